/*
 * Looks up a domain event user by id, asynchronously.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    using System.Threading.Tasks;

    public interface IDomainEventUserProvider
    {
        Task<DomainEventUser> GetUser(string id);
    }
}
