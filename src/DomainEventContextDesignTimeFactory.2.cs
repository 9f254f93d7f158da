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
            optionsBuilder
                .UseSqlServer(connectionString: "Server=localhost;Database=brireliacrm;Trusted_Connection=True;")
                .ReplaceService<IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();

            return new DomainEventContext(optionsBuilder.Options);
        }
    }
}
