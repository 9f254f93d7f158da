using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventParser : IDomainEventParser
    {
        private readonly IDomainEventDenormalizerProvider _denormalizerProvider;
        private readonly IDomainEventUserProvider _userProvider;
        private const string CULTURE_INFO_NAME = "pt-BR";

        public DomainEventParser(IDomainEventDenormalizerProvider denormalizerProvider, IDomainEventUserProvider userProvider)
        {
            _denormalizerProvider = denormalizerProvider;
            _userProvider = userProvider;
        }

        public async Task<List<CorrelatedDisplableEvents>> ParseStreamAsDisplableEvents(IEnumerable<DomainEventEntry> entries)
        {
            var displableEvents = new List<CorrelatedDisplableEvents>();
            var groupedEvents = entries.GroupBy(e => new { e.CorrelationId, e.UserId, e.Timestamp });
            foreach (var group in groupedEvents)
            {
                var userId = group.Key.UserId;
                var user = await _userProvider.GetUser(userId);
                var correlationId = group.Key.CorrelationId;
                var timestamp = group.Key.Timestamp;
                var correlatedEvents = new CorrelatedDisplableEvents
                {
                    CorrelationId = correlationId,
                    UserId = userId,
                    UserName = user.Name,
                    Timestamp = timestamp
                };

                foreach (var eventEntry in group)
                {
                    var type = Type.GetType(eventEntry.Type);
                    if (type == null)
                        type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(eventEntry.Type)).Where(t => t != null).FirstOrDefault();

                    var showDisplableEvent = false;
                    var displableEvent = new DisplableEvent
                    {
                        Sequence = eventEntry.Sequence
                    };


                    var normalizedEvent = Newtonsoft.Json.JsonConvert.DeserializeObject(eventEntry.Payload, type);

                    var displayAttribute = GetDisplayAttribute(type);
                    if (displayAttribute != null)
                    {
                        showDisplableEvent = true;
                        displableEvent.Description = displayAttribute.Description;

                        var properties = GetDisplableProps(type);
                        foreach (var property in properties)
                        {
                            var displayPropertyAttribute = Attribute.GetCustomAttribute(property, typeof(DisplayAttribute)) as DisplayAttribute;
                            if (displayPropertyAttribute != null)
                            {
                                var formatAttribute = Attribute.GetCustomAttribute(property, typeof(DisplayFormatAttribute)) as DisplayFormatAttribute;
                                var rawValue = property.GetValue(normalizedEvent);
                                var propValue = rawValue != null ? rawValue.ToString() : string.Empty;
                                if (formatAttribute != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(formatAttribute.NullDisplayText) && rawValue == null)
                                        propValue = formatAttribute.NullDisplayText;
                                    else if (rawValue != null)
                                        propValue = string.Format(CultureInfo.GetCultureInfo(CULTURE_INFO_NAME), "{0:" + formatAttribute.DataFormatString + "}", rawValue);
                                }

                                displableEvent.Properties[property.Name] = new DisplableEventProperty
                                {
                                    Description = displayPropertyAttribute.Name,
                                    Value = propValue
                                };
                            }
                        }
                    }

                    var denormalizedEvent = await GetDenormalizedDomainEvent(type, normalizedEvent);
                    if (denormalizedEvent != null)
                    {
                        var denomrmalizedType = denormalizedEvent.GetType();
                        var displayAttributeDenomalized = GetDisplayAttribute(denomrmalizedType);
                        if (displayAttributeDenomalized != null || showDisplableEvent)
                        {
                            showDisplableEvent = true;
                            if (displayAttributeDenomalized != null)
                            {
                                displableEvent.Description = displayAttributeDenomalized.Description;
                            }

                            var propertiesDenormalized = GetDisplableProps(denomrmalizedType);
                            foreach (var property in propertiesDenormalized)
                            {
                                var displayPropertyAttribute = Attribute.GetCustomAttribute(property, typeof(DisplayAttribute)) as DisplayAttribute;
                                if (displayPropertyAttribute != null)
                                {
                                    var propDescription = displayPropertyAttribute.Name;

                                    var formatAttribute = Attribute.GetCustomAttribute(property, typeof(DisplayFormatAttribute)) as DisplayFormatAttribute;
                                    var rawValue = property.GetValue(denormalizedEvent);
                                    var propValue = rawValue != null ? rawValue.ToString() : string.Empty;
                                    if (formatAttribute != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(formatAttribute.NullDisplayText) && rawValue == null)
                                            propValue = formatAttribute.NullDisplayText;
                                        else if (rawValue != null)
                                            propValue = string.Format(CultureInfo.GetCultureInfo(CULTURE_INFO_NAME), "{0:" + formatAttribute.DataFormatString + "}", rawValue);
                                    }

                                    if (displableEvent.Properties.TryGetValue(property.Name, out var displableEventProperty))
                                    {
                                        displableEventProperty.Description = propDescription;
                                        displableEventProperty.Value = propValue;
                                    }
                                    else
                                    {
                                        displableEvent.Properties[property.Name] = new DisplableEventProperty()
                                        {
                                            Description = propDescription,
                                            Value = propValue
                                        };
                                    }
                                }
                            }
                        }
                    }

                    if (showDisplableEvent)
                    {
                        correlatedEvents.Events.Add(displableEvent);
                    }
                }

                if (correlatedEvents.Events.Any())
                {
                    displableEvents.Add(correlatedEvents);
                }
            }

            return displableEvents;
        }

        private DisplayAttribute GetDisplayAttribute(Type type)
        {
            return Attribute.GetCustomAttribute(type, typeof(DisplayAttribute)) as DisplayAttribute;
        }

        private IEnumerable<PropertyInfo> GetDisplableProps(Type type)
        {
            return type.GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(DisplayAttribute)));
        }

        private Task<IDenormalizedDomainEvent> GetDenormalizedDomainEvent(Type eventType, object normalizedEvent)
        {
            var methodDenormalizerProvider = nameof(IDomainEventDenormalizerProvider.GetDenormalizerFor);
            var method = typeof(IDomainEventDenormalizerProvider).GetMethod(methodDenormalizerProvider);
            var generic = method.MakeGenericMethod(eventType);
            var denormalizer = generic.Invoke(_denormalizerProvider, new object[] { });
            if (denormalizer != null)
            {
                var methodDenormalizer = nameof(IDomainEventDenormalizer<IDomainEvent, IDenormalizedDomainEvent>.Denormalize);
                return denormalizer.GetType().GetMethod(methodDenormalizer)
                    .Invoke(denormalizer, new object[] { normalizedEvent }) as Task<IDenormalizedDomainEvent>;
            }
            else
            {
                return Task.FromResult<IDenormalizedDomainEvent>(null);
            }
        }
    }
}
