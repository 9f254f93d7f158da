/*
 * Exposes a read-only user identifier for consumers to depend on.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public interface IUserIdResolver
    {
        string UserId { get; }
    }
}
