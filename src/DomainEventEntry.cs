/*
 * One immutable row of the event table: every property has a private setter and is set once by the
 * constructor. Id stays zero until the database generates it on insert. Within one save, Sequence
 * orders the events of one aggregate, and CorrelationId is shared by every event of that save.
 */
using System;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventEntry
    {
        public long Id { get; private set; }

        public string Aggregate { get; private set; }

        public string AggregateId { get; private set; }

        public string Type { get; private set; }

        public DateTime Timestamp { get; private set; }

        public string Payload { get; private set; }

        public string UserId { get; private set; }

        public int Sequence { get; private set; }

        public string CorrelationId { get; private set; }

        public DomainEventEntry(
            string aggregate, string aggregateId, DateTime timestamp,
            int sequence, string correlationId, string payload,
            string type, string userId)
        {
            Aggregate = aggregate;
            AggregateId = aggregateId;

            Type = type;
            UserId = userId;
            Payload = payload;

            Timestamp = timestamp;
            Sequence = sequence;

            CorrelationId = correlationId;
        }
    }
}
