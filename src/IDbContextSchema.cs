/*
 * Declares a contract that exposes one name for a database context schema.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public interface IDbContextSchema
    {
        string Name { get; }
    }
}
