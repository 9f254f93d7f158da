/*
 * Resolves the denormalizer for a domain event type, picked by its generic type argument.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public interface IDomainEventDenormalizerProvider
    {
        IDomainEventDenormalizer<TDomainEvent> GetDenormalizerFor<TDomainEvent>() where TDomainEvent : DomainEvent;
    }
}
