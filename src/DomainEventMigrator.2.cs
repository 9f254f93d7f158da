using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using System.Data.Common;
using System.Reflection;
using Brirelia.BuildingBlocks.DomainEvents.Store.Helpers;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventMigrator : IDomainEventMigrator
    {
        private readonly IDbContextSchema _schema;
        public DomainEventMigrator(IDbContextSchema schema) => _schema = schema;

        public void ApplyMigration(DbConnection dbConnection)
        {
            var dbContextBuilder = new DbContextOptionsBuilder<DomainEventContext>();

            dbContextBuilder.UseSqlServer(connection: dbConnection, sqlServerOptionsAction: options =>
            {
                options.MigrationsHistoryTable("_EFMigrationHistory", _schema.Name);
                options.MigrationsAssembly(typeof(DomainEventContext).GetTypeInfo().Assembly.GetName().Name);
                options.EnableRetryOnFailure(maxRetryCount: 3, maxRetryDelay: TimeSpan.FromSeconds(5), errorNumbersToAdd: null);
            }).ReplaceService<IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();

            var context = new DomainEventContext(dbContextBuilder.Options, new DbContextSchema(_schema.Name));
            context.Database.Migrate();
        }
    }
}
