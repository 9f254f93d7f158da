/*
 * Converts stored event entries into lists of correlated displayable events, with one overload
 * that takes entries only and one that also takes a search string.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IDomainEventParser
    {
        Task<List<CorrelatedDisplableEvents>> ParseStreamAsDisplableEvents(IEnumerable<DomainEventEntry> entries);

        /// <summary>
        /// Does the same conversion, also given a search string.
        /// </summary>
        Task<List<CorrelatedDisplableEvents>> ParseStreamAsDisplableEvents(IEnumerable<DomainEventEntry> entries, string search);
    }
}
