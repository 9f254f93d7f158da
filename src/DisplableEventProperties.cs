/*
 * Holds a description paired with a value of any type.
 */
namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DisplableEventProperties
    {
        public string Description { get; set; }
        /// <summary>
        /// Typed as object, so value types are boxed when stored.
        /// </summary>
        public object Value { get; set; }
    }
}
