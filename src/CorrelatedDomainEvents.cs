using System;
using System.Collections.Generic;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class CorrelatedDisplableEvents
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public DateTime Timestamp { get; set; }
        public string CorrelationId { get; set; }
        public List<DisplableEvent> Events { get; set; } = new List<DisplableEvent>();
    }

    public class DisplableEvent
    {
        public string Description { get; set; }
        public int Sequence { get; set; }
        public Dictionary<string, DisplableEventProperty> Properties { get; set; } = new Dictionary<string, DisplableEventProperty>();
    }

    public class DisplableEventProperty
    {
        public string Description { get; set; }
        public object Value { get; set; }
    }
}
