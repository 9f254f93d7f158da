/*
 * Turns one domain event of a fixed type into its denormalized form, asynchronously.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    using System.Threading.Tasks;

    public interface IDomainEventDenormalizer<TDomainEvent> where TDomainEvent : DomainEvent
    {
        Task<IDenormalizedDomainEvent> Denormalize(TDomainEvent @event);
    }
}
