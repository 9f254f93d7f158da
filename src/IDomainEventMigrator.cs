/*
 * Applies a migration through a database connection that the caller passes in.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    using System.Data.Common;

    public interface IDomainEventMigrator
    {
        void ApplyMigration(DbConnection dbConnection);
    }
}
