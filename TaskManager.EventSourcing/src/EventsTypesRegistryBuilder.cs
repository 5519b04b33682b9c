/*
 * Builds an EventsTypesRegistry by naming every concrete event class, taking the
 * EventNameAttribute first and otherwise the first convention that supplies a name. Duplicate
 * names fail at once, while classes left without a name are gathered and reported together after
 * the scan, so one run lists all of them.
 */
using System.Reflection;

namespace TaskManager.EventSourcing
{
    public class EventsTypesRegistryBuilder
    {
        public class BuilderOptions
        {
            public IEnumerable<IExtractEventName> EventNameConventions { get; set; }
        }

        public static EventsTypesRegistry Build(
            System.Reflection.Assembly assembly,
            Action<BuilderOptions> configureOptions)
        {
            // Only IEvent types reach the other overload from here, so its not-an-event check
            // fires only for caller-supplied type lists.
            return Build(
                assembly
                    .GetTypes()
                    .Where(x => typeof(IEvent).IsAssignableFrom(x)),
                configureOptions);
        }

        public static EventsTypesRegistry Build(
            IEnumerable<Type> types,
            Action<BuilderOptions> configureOptions)
        {
            var builderOptions = new BuilderOptions();
            configureOptions(builderOptions);

            // Conventions left unset mean none are tried, so every event then needs the attribute.
            var eventNameConventions = (builderOptions.EventNameConventions ?? Enumerable.Empty<IExtractEventName>()).ToList();

            var eventsByName = new Dictionary<string, Type>();
            var eventNameByType = new Dictionary<Type, string>();
            List<Type> eventsWithoutName = new List<Type>();

            foreach (var type in types)
            {
                // Interfaces, structs and abstract classes are skipped silently rather than
                // rejected.
                if (!type.IsClass || type.IsAbstract)
                {
                    continue;
                }
                else if (!typeof(IEvent).IsAssignableFrom(type))
                {
                    throw new ArgumentException("Class " + type.FullName + " is not an event class");

                }

                var eventNameAttribute = type.GetCustomAttribute<EventNameAttribute>();
                var eventName = eventNameAttribute?.Name;

                // An attribute whose Name is null still blocks the conventions, so that class ends
                // up in the unnamed list.
                if (eventNameAttribute is null)
                {
                    foreach (var convention in eventNameConventions)
                    {
                        string? conventionEventName = null;
                        if (convention.TryGetName(type, out conventionEventName))
                        {
                            eventName = conventionEventName;
                            break;
                        }

                    }
                }

                if (eventName == null)
                {
                    eventsWithoutName.Add(type);
                    continue;
                }

                // This check runs before either Add, so a type listed twice is reported as a
                // duplicate name rather than a duplicate key.
                if (eventsByName.ContainsKey(eventName))
                {
                    throw new ArgumentException(
                        $"Event name '{eventName}' is already registered");
                }

                eventsByName.Add(eventName, type);
                eventNameByType.Add(type, eventName);
            }

            if (eventsWithoutName.Any())
                throw new EventsWithUndefinedNamesFound(eventsWithoutName);

            return new EventsTypesRegistry(eventsByName, eventNameByType);
        }
    }
}
