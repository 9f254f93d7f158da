/*
 * Creates migrations for EF Core. A migration whose constructor takes an IDbContextSchema gets the
 * Schema of the DomainEventContext being migrated, so its tables go under that schema; any other
 * migration is created as EF Core does.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;

namespace Brirelia.BuildingBlocks.DomainEvents.Store.Helpers
{
#pragma warning disable EF1001 // MigrationsAssembly is the service that EF Core itself registers.
    public class DbSchemaAwareMigrationAssembly : MigrationsAssembly
    {
        private readonly DbContext _context;

        public DbSchemaAwareMigrationAssembly(
            ICurrentDbContext currentContext, IDbContextOptions options,
            IMigrationsIdGenerator idGenerator, IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
            : base(currentContext, options, idGenerator, logger)
        {
            _context = currentContext.Context;
        }

        public override Migration CreateMigration(TypeInfo migrationClass, string activeProvider)
        {
            var ctor = migrationClass.GetConstructor(new[] { typeof(IDbContextSchema) });
            if (ctor != null && _context is DomainEventContext context)
            {
                var migration = (Migration)ctor.Invoke(new object[] { context.Schema });
                migration.ActiveProvider = activeProvider;
                return migration;
            }

            return base.CreateMigration(migrationClass, activeProvider);
        }
    }
#pragma warning restore EF1001
}
