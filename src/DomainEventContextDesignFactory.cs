/*
 * Builds the domain event context for design-time tooling such as migrations. It configures the
 * MySQL provider from a fixed connection string and ignores the command-line arguments.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventContextDesignFactory : IDesignTimeDbContextFactory<DomainEventContext>
    {

        public DomainEventContext CreateDbContext(string[] args)
        {
            var connectionString = "Data Source=localhost; port=3306; Initial Catalog=brireliacrm; uid=root;";


            var optionsBuilder = new DbContextOptionsBuilder<DomainEventContext>();
            // The built options carry the provider choice into the context's constructor.
            optionsBuilder.UseMySql(connectionString);

            return new DomainEventContext(optionsBuilder.Options);
        }

    }
}
