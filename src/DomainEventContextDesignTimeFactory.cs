/*
 * Gives the EF Core design-time tools a context bound to a fixed local SQL Server database with
 * integrated security, with the migrations assembly service replaced by
 * DbSchemaAwareMigrationAssembly. The context is created without a schema, so the default schema
 * applies.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Migrations;
using Brirelia.BuildingBlocks.DomainEvents.Store.Helpers;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventContextDesignTimeFactory : IDesignTimeDbContextFactory<DomainEventContext>
    {
        public DomainEventContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<DomainEventContext>();

            optionsBuilder.UseSqlServer(
                "Server=localhost;Database=brireliacrm;Trusted_Connection=True;")
                .ReplaceService<IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();

            return new DomainEventContext(optionsBuilder.Options);
        }
    }
}
