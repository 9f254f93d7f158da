/*
 * Writes domain events inside a transaction the caller supplies, and reads back one aggregate's
 * entries by aggregate name and id.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    using System.Threading.Tasks;
    using System.Data.Common;
    using System.Collections.Generic;

    public interface IDomainEventStore
    {
        Task StoreStreamAsync(DbTransaction transaction, params DomainEvent[] events);

        /// <summary>
        /// Overload that also takes the id of the acting user.
        /// </summary>
        Task StoreStreamAsync(DbTransaction transaction, string userId, params DomainEvent[] events);

        Task<List<DomainEventEntry>> GetStream(string aggregate, string aggregateId);
    }
}
