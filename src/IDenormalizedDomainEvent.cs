/*
 * Marks the denormalized form of a domain event that a denormalizer returns for display.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public interface IDenormalizedDomainEvent
    {
    }
}
