/*
 * Marks an event class with its stored name, which EventsTypesRegistryBuilder prefers over naming
 * conventions.
 */
namespace TaskManager.EventSourcing
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EventNameAttribute : Attribute
    {
        public string Name { get; }

        public EventNameAttribute(string name)
        {
            Name = name;
        }
    }
}
