/*
 * Applies pending migrations for the event table over a connection the caller supplies. Both the
 * tables and the migration history are placed under the configured schema name.
 */
using System;
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Brirelia.BuildingBlocks.DomainEvents.Store.Helpers;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventMigrator : IDomainEventMigrator
    {
        private readonly IDbContextSchema _schema;
        public DomainEventMigrator(IDbContextSchema schema){
            _schema = schema;
        }
        public void ApplyMigration(DbConnection dbConnection)
        {
            var optionsBuilder = new DbContextOptionsBuilder<DomainEventContext>();

            optionsBuilder.UseSqlServer(
                dbConnection,
                options =>
                    {
                        // Keeping a history table per schema lets each schema track its own
                        // applied migrations.
                        options.MigrationsHistoryTable("_EFMigrationHistory", _schema.Name);
                        options.MigrationsAssembly(typeof(DomainEventContext).GetTypeInfo().Assembly.GetName().Name);
                        
                        // Transient failures are retried up to three times, waiting at most five
                        // seconds between tries. The 300-second command timeout gives long
                        // migrations time to finish.
                        options.EnableRetryOnFailure(3, TimeSpan.FromSeconds(5), null);

                        options.CommandTimeout(300);
                    })
                .ReplaceService<IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();

            // The schema is also passed to the context, so HasDefaultSchema puts the tables in the
            // same schema as the history table.
            using var dbContext = new DomainEventContext(optionsBuilder.Options, new DbContextSchema(_schema.Name));

            dbContext.Database.Migrate();
        }
    }
}
