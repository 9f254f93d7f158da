using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class JsonIgnoreAggregateContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member.Name == nameof(IDomainEvent.AggregateId)
                || member.Name == nameof(IDomainEvent.Aggregate))
                property.Ignored = true;
            return property;
        }
    }
}
