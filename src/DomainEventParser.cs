/*
 * Turns stored event rows into display groups for an activity log. Rows are grouped by correlation
 * id, user and timestamp. Each row's type is resolved by name, rebuilt from its JSON payload, and
 * labeled from Display and DisplayFormat attributes, first on the event class and then on the form
 * returned by any registered denormalizer. An event appears only if one of those two classes
 * carries a class-level Display attribute. Groups left with no events are dropped, and the result
 * keeps the order in which groups first appear in the input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventParser : IDomainEventParser
    {
        private readonly IDomainEventDenormalizerProvider _denormalizerProvider;
        private readonly IDomainEventUserProvider _userProvider;

        public DomainEventParser(IDomainEventDenormalizerProvider denormalizerProvider, IDomainEventUserProvider userProvider)
        {
            _denormalizerProvider = denormalizerProvider;
            _userProvider = userProvider;
        }

        public async Task<List<CorrelatedDisplableEvents>> ParseStreamAsDisplableEvents(IEnumerable<DomainEventEntry> entries)
        {
            return await GetDisplableEvents(entries);
        }

        public async Task<List<CorrelatedDisplableEvents>> ParseStreamAsDisplableEvents(IEnumerable<DomainEventEntry> entries, string search)
        {
            return await GetDisplableEvents(entries, search);
        }

        /// <summary>
        /// Both public overloads end here; the default empty search turns filtering off.
        /// </summary>
        async Task<List<CorrelatedDisplableEvents>> GetDisplableEvents(IEnumerable<DomainEventEntry> entries, string search = "")
        {
            var displableEvents = new List<CorrelatedDisplableEvents>();

            // One save in the store shares correlation id, user and timestamp, so a group normally
            // holds the events of one save. GroupBy keeps the first-seen order of keys and of the
            // rows within each key.
            var groupedEvents = entries.GroupBy(e => (e.CorrelationId, e.UserId, e.Timestamp));

            foreach (var group in groupedEvents)
            {
                var userId = group.Key.UserId;
                // The user is looked up once per group, and the lookups run one after another.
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
                    // The store writes FullName without an assembly name, and Type.GetType finds
                    // such names only in the calling assembly and the core library. Otherwise
                    // every loaded assembly is searched and the first match wins.
                    var eventType = Type.GetType(eventEntry.Type) ?? AppDomain.CurrentDomain.GetAssemblies()
                            .Select(a => a.GetType(eventEntry.Type))
                            .FirstOrDefault(t => t != null);

                    // normaliza o evento
                    var normalizedEventDisplayInfo = GetDisplayAttribute(eventType);
                    // The search is a case-insensitive substring match on the class-level Display
                    // Description; an event whose class has no Display attribute passes this
                    // filter. Example: the search "order" keeps "Order created" and skips "Invoice
                    // paid".
                    if (!string.IsNullOrEmpty(search) && (normalizedEventDisplayInfo != null && !normalizedEventDisplayInfo.Description.ToLower().Contains(search.ToLower()))){
                        continue;
                    }

                    // This flag decides whether the event is added to its group, and it is set
                    // once either form proves displayable.
                    var showDisplableEvent = false;

                    var displableEvent = new DisplableEvent
                    {
                        Sequence = eventEntry.Sequence
                    };

                    object normalizedEvent = null;
                    // A (string, int) constructor gets the aggregate id and the literal 1;
                    // otherwise a (string) constructor gets the id. The payload then fills the
                    // other members, which matters because AggregateId was left out of the JSON
                    // when it was stored.
                    var ctor = eventType.GetConstructor(new[] { typeof(string), typeof(int) });
                    if (ctor != null)
                    {
                        normalizedEvent = ctor.Invoke(new object[] { eventEntry.AggregateId, 1 });
                    }
                    else
                    {
                        ctor = eventType.GetConstructor(new[] { typeof(string) });
                        if (ctor != null)
                        {
                            normalizedEvent = ctor.Invoke(new object[] { eventEntry.AggregateId });
                        }
                    }

                    if (normalizedEvent != null)
                    {
                        // PopulateObject overwrites only the members present in the JSON, so the
                        // id passed to the constructor survives.
                        JsonConvert.PopulateObject(eventEntry.Payload, normalizedEvent);
                    }
                    else
                    {
                        // Without a matching constructor, Json.NET decides how to create the
                        // instance, and the aggregate id is not restored from the row.
                        normalizedEvent = JsonConvert.DeserializeObject(eventEntry.Payload, eventType);
                    }


                    if (normalizedEventDisplayInfo != null)
                    {
                        showDisplableEvent = true;

                        displableEvent.Description = normalizedEventDisplayInfo.Description;

                        var normalizedEventDisplableProps = GetDisplableProps(eventType);

                        foreach (var prop in normalizedEventDisplableProps)
                        {
                            if (prop.GetCustomAttribute(typeof(DisplayAttribute)) is DisplayAttribute propDisplay)
                            {
                                var displayFormat = prop.GetCustomAttribute(typeof(DisplayFormatAttribute)) as DisplayFormatAttribute;
                                var originalValue = prop.GetValue(normalizedEvent);
                                // Without DisplayFormat the value is ToString(), or empty for
                                // null. With it, a null becomes NullDisplayText when that text is
                                // non-blank, and a non-null value is formatted with the pt-BR
                                // culture. Example: DataFormatString "N2" turns 1234.5 into
                                // "1.234,50". DataFormatString is placed inside "{0:...}", so it
                                // must be a bare format such as "d" or "N2".
                                var value = originalValue != null ? originalValue.ToString() : string.Empty;
                                if (displayFormat != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(displayFormat.NullDisplayText) && originalValue == null)
                                    {
                                        value = displayFormat.NullDisplayText;
                                    }
                                    else if (originalValue != null)
                                    {
                                        value = string.Format(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"), "{0:" + displayFormat.DataFormatString + "}", originalValue);
                                    }
                                }

                                displableEvent.Properties[prop.Name] = new DisplableEventProperty
                                {
                                    Description = propDisplay.Name,
                                    Value = value
                                };
                            }
                        }
                    }

                    // denormaliza o evento
                    var denormalizedEvent = await GetDenormalizedDomainEvent(eventType, normalizedEvent);

                    // A null result, meaning no denormalizer is registered, leaves only the
                    // normalized display data.
                    if (denormalizedEvent != null)
                    {
                        var denormalizedEventType = denormalizedEvent.GetType();

                        var denormalizedEventDisplayInfo = GetDisplayAttribute(denormalizedEventType);
                        // The block runs if either form is displayable, so a denormalized type
                        // without its own Display attribute still adds its properties to an event
                        // that is already shown.
                        if (denormalizedEventDisplayInfo != null | showDisplableEvent)
                        {
                            showDisplableEvent = true;

                            if (denormalizedEventDisplayInfo != null)
                            {
                                displableEvent.Description = denormalizedEventDisplayInfo.Description;
                            }
                            var denormalizedEventDisplableProps = GetDisplableProps(denormalizedEventType);

                            foreach (var prop in denormalizedEventDisplableProps)
                            {
                                if (prop.GetCustomAttribute(typeof(DisplayAttribute)) is DisplayAttribute propDisplay)
                                {
                                    var desc = propDisplay.Name;

                                    var displayFormat = prop.GetCustomAttribute(typeof(DisplayFormatAttribute)) as DisplayFormatAttribute;

                                    var originalValue = prop.GetValue(denormalizedEvent);

                                    string link = null;
                                    object value = string.Empty;
                                    if (originalValue != null)
                                    {
                                        // A DomainEventPropertyLink shows its FileName as the
                                        // value and keeps its Link, which makes a new entry carry
                                        // a link. Any DisplayFormat below is still applied to the
                                        // raw link object, not to the FileName.
                                        if (originalValue is DomainEventPropertyLink propertyLink)
                                        {
                                            value = propertyLink.FileName;
                                            link = propertyLink.Link;
                                        }
                                        else
                                        {
                                            value = originalValue.ToString();
                                        }
                                    }
                                    if (displayFormat != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(displayFormat.NullDisplayText) && originalValue == null)
                                        {
                                            value = displayFormat.NullDisplayText;
                                        }
                                        else if (originalValue != null)
                                        {
                                            value = string.Format(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"), "{0:" + displayFormat.DataFormatString + "}", originalValue);
                                        }
                                    }

                                    DisplableEventProperty displableEventProp = null;
                                    // A property already set from the normalized event keeps its
                                    // entry object and takes the denormalized label and value. Its
                                    // type does not change, so no link is attached in this case.
                                    if (displableEvent.Properties.TryGetValue(prop.Name, out displableEventProp))
                                    {
                                        displableEventProp.Description = desc;
                                        displableEventProp.Value = value;
                                    }
                                    else
                                    {
                                        if (link != null)
                                        {
                                            displableEvent.Properties[prop.Name] = new DisplableEventPropertyWithLink
                                            {
                                                Description = desc,
                                                Value = value,
                                                Link = link
                                            };
                                        }
                                        else
                                        {
                                            displableEvent.Properties[prop.Name] = new DisplableEventProperty
                                            {
                                                Description = desc,
                                                Value = value
                                            };
                                        }
                                    }
                                    link = null;
                                    displableEventProp = null;
                                }
                            }
                        }
                    }

                    // Events that are displayable in neither form are dropped, together with any
                    // properties gathered for them.
                    if (showDisplableEvent)
                    {
                        correlatedEvents.Events.Add(displableEvent);
                    }

                    normalizedEvent = null;
                }

                // A group whose events were all filtered out or hidden is left out entirely.
                if (correlatedEvents.Events.Any())
                {
                    displableEvents.Add(correlatedEvents);
                }
            }

            return displableEvents;
        }

        DisplayAttribute GetDisplayAttribute(Type type)
        {
            return type.GetCustomAttribute(typeof(DisplayAttribute)) as DisplayAttribute;
        }

        /// <summary>
        /// Lazily filters the public properties down to those carrying Display, and is evaluated
        /// again on each enumeration.
        /// </summary>
        IEnumerable<System.Reflection.PropertyInfo> GetDisplableProps(Type type)
        {
            return type.GetProperties().Where(prop => System.Attribute.IsDefined(prop, typeof(DisplayAttribute)));
        }

        /// <summary>
        /// Closes IDomainEventDenormalizerProvider.GetDenormalizerFor over the runtime event type
        /// and calls the returned denormalizer's Denormalize with the rebuilt event. When no
        /// denormalizer exists, the result is a completed task holding null. The result is cast
        /// with as, so Denormalize must return a Task&lt;IDenormalizedDomainEvent&gt;.
        /// </summary>
        Task<IDenormalizedDomainEvent> GetDenormalizedDomainEvent(
            Type eventType, object normalizedEvent)
        {
            var method = typeof(IDomainEventDenormalizerProvider)
                .GetMethod("GetDenormalizerFor");

            var genericMethod = method.MakeGenericMethod(eventType);

            var denormalizer = genericMethod.Invoke(_denormalizerProvider, null);

            if (denormalizer != null)
            {
                // The method is looked up by name on the denormalizer's runtime type, so that type
                // must expose exactly one public Denormalize.
                var denormalizeMethod = denormalizer.GetType()
                    .GetMethod("Denormalize");

                return denormalizeMethod.Invoke(denormalizer, new object[] { normalizedEvent }) as Task<IDenormalizedDomainEvent>;
            }
            return Task.FromResult(default(IDenormalizedDomainEvent));
        }
    }

    /// <summary>
    /// One row of the activity log: the displayable events that share a correlation id, user and
    /// timestamp.
    /// </summary>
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

        /// <summary>
        /// Entries are keyed by property name, so normalized and denormalized properties with the
        /// same name share one entry.
        /// </summary>
        public Dictionary<string, DisplableEventProperty> Properties { get; set; } = new Dictionary<string, DisplableEventProperty>();
    }

    public class DisplableEventProperty
    {
        public string Description { get; set; }

        /// <summary>
        /// The parser always stores a string here.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// Used only for denormalized values that came from a DomainEventPropertyLink and had no
    /// earlier entry.
    /// </summary>
    public class DisplableEventPropertyWithLink : DisplableEventProperty
    {
        public string Link { get; set; }
    }
    /// <summary>
    /// Denormalized events expose this as a property value to show a file name together with its
    /// link.
    /// </summary>
    public class DomainEventPropertyLink
    {
        public string FileName { get; set; }

        public string Link { get; set; }
    }
}
