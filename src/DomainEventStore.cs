/*
 * Persists domain events as JSON rows inside a transaction the caller owns, and reads them back
 * per aggregate. StoreAsync joins that transaction, stamps every event of one call with a single
 * UTC time and correlation id, numbers events from 1 per aggregate, and saves once. GetStream
 * returns them ordered by time, then by sequence.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventStore : IDomainEventStore
    {
        private readonly DomainEventContext _context;
        public DomainEventStore(DomainEventContext context)
        {
            _context = context;
        }
        private async Task StoreAsync(string userId, DbTransaction transaction, params DomainEvent[] eventStream)
        {
            // The in-memory provider has no relational transactions, so joining is skipped there.
            // Clearing first drops any transaction left over from an earlier call before joining
            // the new one.
            if (_context.Database.ProviderName != "Microsoft.EntityFrameworkCore.InMemory"){
                _context.Database.UseTransaction(null);
                _context.Database.UseTransaction(transaction);
            }

            var timestamp = DateTime.UtcNow;
            var correlationId = Guid.NewGuid().ToString();

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new JsonIgnoreAggregateContractResolver()
            };

            // Group commands by aggregate used
            var groupedEvents = eventStream.GroupBy(d => (d.AggregateId, d.Aggregate));

            foreach (var aggregateEvents in groupedEvents)
            {
                // Sequence restarts for each aggregate. Example: two events for order A and one
                // for order B become A:1, A:2 and B:1, all with one timestamp, which is why
                // readers order by sequence after timestamp.
                var sequence = 1;
                var aggregateId = aggregateEvents.Key.AggregateId;
                var aggregate = aggregateEvents.Key.Aggregate;
                foreach (var @event in aggregateEvents)
                {
                    if (string.IsNullOrWhiteSpace(@event.AggregateId))
                        throw new InvalidOperationException($"O Id do Agregado não deve ser vazio ou nulo");

                    // AggregateId and Aggregate are kept out of the payload because they are
                    // stored as columns. The type is saved as FullName without its assembly name.
                    var payload = JsonConvert.SerializeObject(@event, settings);
                    var type = @event.GetType().FullName;

                    var domainEventEntry = new DomainEventEntry(aggregate, aggregateId, timestamp, sequence, correlationId, payload, type, userId);
                    _context.DomainEvents.Add(domainEventEntry);
                    sequence++;
                }
            }

            await _context.SaveChangesAsync();
        }

        public async Task<System.Collections.Generic.List<DomainEventEntry>> GetStream(string aggregate, string aggregateId)
        {
            return await _context.DomainEvents
                    .Where(d => d.AggregateId == aggregateId && d.Aggregate == aggregate)
                    .OrderBy(d => d.Timestamp)
                    .ThenBy(d => d.Sequence)
                    .ToListAsync();
        }

        public Task StoreStreamAsync(DbTransaction transaction, params DomainEvent[] events)
        {
            return StoreAsync(null, transaction, events);
        }

        public Task StoreStreamAsync(DbTransaction transaction, string userId, params DomainEvent[] events)
        {
            return StoreAsync(userId, transaction, events);
        }
    }

    public class JsonIgnoreAggregateContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // Members are matched by name only, so a property named AggregateId or Aggregate is
            // dropped from any serialized type.
            if (member.Name == "AggregateId" || member.Name == "Aggregate")
            {
                property.Ignored = true;
            }

            return property;
        }
    }
}
