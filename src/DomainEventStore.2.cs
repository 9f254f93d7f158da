using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventStore : IDomainEventStore
    {
        private readonly DomainEventContext _context;

        public DomainEventStore(DomainEventContext context) => _context = context;

        private async Task StoreAsync(string userId, DbTransaction transaction, params DomainEvent[] eventStream)
        {
            _context.Database.UseTransaction(null);

            if (transaction != null)
            {
                _context.Database.UseTransaction(transaction);
            }

            var timestamp = DateTime.Now;

            var correlationId = Guid.NewGuid().ToString();
            var jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new JsonIgnoreAggregateContractResolver()
            };

            var groupedEvents = eventStream.GroupBy(d => new { d.AggregateId, d.Aggregate });
            foreach (var agregateEvents in groupedEvents)
            {
                var sequence = 1;
                var aggregateId = agregateEvents.Key.AggregateId;
                var aggregate = agregateEvents.Key.Aggregate;
                foreach (var domainEvent in agregateEvents)
                {
                    if (string.IsNullOrWhiteSpace(domainEvent.AggregateId))
                        throw new InvalidOperationException($"O Id do Agregado não deve ser vazio ou nulo");

                    var payload = JsonConvert.SerializeObject(domainEvent, jsonSettings);
                    var type = domainEvent.GetType().FullName;
                    var domainEventEntry = new DomainEventEntry(aggregate, aggregateId, timestamp, sequence, correlationId, payload, type, userId);
                    _context.DomainEvents.Add(domainEventEntry);
                    sequence++;
                }
            }

            await _context.SaveChangesAsync();
        }

        public async Task<List<DomainEventEntry>> GetStream(string aggregate, string aggregateId)
        {
            return await _context.DomainEvents.Where(d => d.AggregateId == aggregateId && d.Aggregate == aggregate)
                .OrderBy(d => d.Timestamp)
                .ThenBy(d => d.Sequence)
                .ToListAsync();
        }

        public Task StoreStreamAsync(DbTransaction transaction, params DomainEvent[] events)
            => StoreAsync(null, transaction, events);

        public Task StoreStreamAsync(DbTransaction transaction, string userId, params DomainEvent[] events)
            => StoreAsync(userId, transaction, events);
    }
}
