/*
 * The base class of the events that callers store. The store keeps AggregateId and Aggregate in
 * their own columns, groups a save by them and leaves both out of the JSON payload.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public abstract class DomainEvent
    {
        protected DomainEvent(string aggregate, string aggregateId)
        {
            Aggregate = aggregate;
            AggregateId = aggregateId;
        }

        public string Aggregate { get; private set; }

        public string AggregateId { get; private set; }
    }
}
