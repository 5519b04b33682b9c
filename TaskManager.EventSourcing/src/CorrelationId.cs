using System.Text.RegularExpressions;

namespace TaskManager.EventSourcing
{
    public struct CorrelationId : IEquatable<CorrelationId>
    {
        /// <summary>
        /// Groups 1 to 5 are command id, attempt, client name, source id and user id; the client
        /// name must contain a dot, the user id must be digits, and the pattern is not anchored at
        /// the start.
        /// </summary>
        private static readonly Regex CorrelationIdStringRegex = new("([0-9]+):([0-9]+)@(.+\\.\\w+)\\.([\\w-]+)\\.([0-9]+)$");

        public string CreatorUserId { get; private set; }
        public string CommandId { get; private set; }
        public string CommandSourceId { get; private set; }
        public int CommandAttemptId { get; private set; }
        public string ClientName { get; private set; }
        private readonly string _idValue;

        public CorrelationId(string creatorUserId, string commandId, string commandSourceId, int commandAttemptId, string clientName)
        {
            CreatorUserId = creatorUserId;
            // A null command id is stored as "0" before the id string is built.
            CommandId = commandId ?? "0";
            ClientName = clientName;
            CommandAttemptId = commandAttemptId;
            CommandSourceId = commandSourceId;
            
            _idValue = BuildIdValue(CommandId, CommandAttemptId, ClientName, CommandSourceId, CreatorUserId);
        }

        public static bool TryParse(string value, out CorrelationId correlationId)
        {
            var match = CorrelationIdStringRegex.Match(value ?? "");
            if (!match.Success)
            {
                correlationId = default;
                return false;
            }

            var commandId = match.Groups[1].Value;
            var commandAttemptId = int.Parse(match.Groups[2].Value);
            var clientName = match.Groups[3].Value;
            var commandSourceId = match.Groups[4].Value;
            var creatorUserId = match.Groups[5].Value;

            correlationId = new CorrelationId(creatorUserId, commandId, commandSourceId, commandAttemptId, clientName);

            return true;
        }

        public override string ToString()
        {
            // A default struct never ran the constructor, so its id string is null and it prints
            // as empty text.
            return _idValue ?? "";
        }

        public override int GetHashCode()
        {
            return _idValue == null ? 0 : _idValue.GetHashCode();
        }

        public bool Equals(CorrelationId other)
        {
            // Two values are equal when their built strings match, whatever part values produced
            // them; two default structs are equal.
            return _idValue == other._idValue;
        }

        public override bool Equals(object obj)
        {
            if (obj is CorrelationId)
            {
                var other = (CorrelationId)obj;
                return Equals(other);
            }

            return false;
        }

        public static bool operator ==(CorrelationId x, CorrelationId y)
        {
            return x.Equals(y);
        }

        public static bool operator != (CorrelationId a, CorrelationId b)
        {
            return !(a == b);
        }

        private static string BuildIdValue(string commandId, int commandAttemptId, string clientName, string commandSourceId, string creatorUserId) =>
            $"{commandId}:{commandAttemptId}@{clientName}.{commandSourceId}.{creatorUserId}";
    }
}
