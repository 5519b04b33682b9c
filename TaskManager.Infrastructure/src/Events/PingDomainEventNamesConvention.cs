namespace TaskManager.Infrastructure.Events
{
    using System;
    using System.Text.RegularExpressions;
    using EventSourcing;

    public class PingDomainEventNamesConvention : IExtractEventName
    {
        /// <summary>
        /// The pattern is not anchored, and the greedy group extends to the last ".Events". For
        /// example, TaskManager.Domain.Users.Events.X gives "Users".
        /// </summary>
        private static readonly Regex NamespaceRegex = new Regex(@"TaskManager\.Domain\.(?<namespace>.*)\.Events");
        /// <summary>
        /// The greedy name takes all but the last version suffix, e.g. "PingV2V3" gives "PingV2"
        /// and "3".
        /// </summary>
        private static readonly Regex VersionNameRegex = new Regex(@"^(?<eventName>.*)V(?<version>\d+)$");

        /// <summary>
        /// Converts type (name and namespace) to event's version name.
        /// Type must be are at some sibling to Events namespace, so namespace will be converted into event namespace qualifier
        /// All type name expected to be in form &lt;name&gt;V&lt;version&gt; (BirthdayV1), and will be converted to &lt;namespace&gt;.&lt;name&gt;.v&lt;version&gt; name.
        /// If any condition fails function returns false and event name will not be set.
        /// </summary>
        /// <returns>Returns false if name cannot be generated; true otherwise</returns>
        public bool TryGetName(string typeFullName, string typeName, out string name)
        {
            // Only the full name is checked for null; a null typeName throws inside Regex.Match.
            if (typeFullName == null)
            {
                name = null;
                return false;
            }

            var namespaceMatch = NamespaceRegex.Match(typeFullName);
            var name_ = VersionNameRegex.Match(typeName);
            if (!namespaceMatch.Success || !name_.Success)
            {
                name = null;
                return false;
            }

            var namespaceName = namespaceMatch.Groups["namespace"].Value;
            var eventName = name_.Groups["eventName"].Value;
            var version = name_.Groups["version"].Value;
            if (string.IsNullOrEmpty(namespaceName) ||
                string.IsNullOrEmpty(eventName) ||
                string.IsNullOrEmpty(version))
            {
                name = null;
                return false;
            }

            // TaskManager.Domain.Users.Events.BirthdayV1 gives "Users.Birthday.v1".
            name = $"{namespaceName}.{eventName}.v{version}";
            return true;
        }

        /// <summary>
        /// Type.FullName can be null, e.g. for generic parameters; in that case this returns false.
        /// </summary>
        public bool TryGetName(Type type, out string name) => this.TryGetName(type.FullName, type.Name, out name);
    }
}
