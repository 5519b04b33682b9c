/*
 * Exception raised by EventsTypesRegistryBuilder after its scan, listing every event class that
 * got no name from the attribute or any convention. The message puts each full type name on its
 * own tab-indented line under a header, and Types keeps the same classes for code.
 */
using System.Text;

namespace TaskManager.EventSourcing
{
    public class EventsWithUndefinedNamesFound : Exception
    {
        public EventsWithUndefinedNamesFound(
            IEnumerable<Type> types)
            : base(BuildMessage(types))
        {
            Types = types;
        }

        public IEnumerable<Type> Types { get; }

        private static string BuildMessage(
            IEnumerable<Type> types)
        {
            var messageBuilder = new StringBuilder();
            messageBuilder.AppendLine(
                "The following event types have no EventNameAttribute and don't meet any event name convention:");
            foreach (var type in types)
            {
                messageBuilder.AppendLine($"\t{type.FullName}");
            }

            return messageBuilder.ToString();
        }
    }
}
