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

        public DomainEventEntry(string aggregate, string aggregateId, DateTime timestamp, int sequence, string correlationId,
            string payload, string type, string userId)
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
