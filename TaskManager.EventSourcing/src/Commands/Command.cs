/*
 * Data types for commands: an abstract base whose metadata has protected setters, the events a
 * command produced for each stream, a string-backed group id value type, and a named batch of
 * commands. CommandsBus writes SourceId and SourceDeviceId on Command through reflection, so those
 * two are filled in after construction.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;

namespace TaskManager.EventSourcing.Commands
{
    public abstract class Command : ICommand
    {
        /// <summary>
        /// CommandsBus sets this through reflection, together with SourceDeviceId, only when it is
        /// still null at send time.
        /// </summary>
        public string SourceId { get; protected set; }
        public long CommandId { get; protected set; }
        public int AttemptId { get; protected set; }
        public IEnumerable<CommandEventsStream> ProducedEvents { get; protected set; }
        public CommandGroupId GroupId { get; protected set; }
        public DeviceId SourceDeviceId { get; protected set; }
    }

    public class CommandEventsStream
    {
        /// <summary>
        /// Stores the arguments as given without checks, so Events keeps the caller's sequence
        /// reference and is not enumerated here.
        /// </summary>
        public CommandEventsStream(IIdentityEntity streamId, string typeDiscriminator, string streamName, IEnumerable<IEvent> events, int unmutatedVersion, int mutatedVersion)
        {
            StreamName = streamName;
            Events = events;
            UnmutatedVersion = unmutatedVersion;
            MutatedVersion = mutatedVersion;

            StreamId = streamId;
            TypeDiscriminator = typeDiscriminator;
        }

        public string StreamName { get; protected set; }
        public IIdentityEntity StreamId { get; protected set; }
        public string TypeDiscriminator { get; protected set; }
        public IEnumerable<IEvent> Events { get; protected set; }
        public int UnmutatedVersion { get; protected set; }
        public int MutatedVersion { get; protected set; }
    }

    public readonly struct CommandGroupId : IEquatable<CommandGroupId>
    {
        /// <summary>
        /// Wraps the empty string; Parse(null) and Parse("") both equal Empty, while
        /// default(CommandGroupId) holds a null Value and does not equal Empty.
        /// </summary>
        public static readonly CommandGroupId Empty = new CommandGroupId("");

        private CommandGroupId(string value) => Value = value;

        public string Value { get; }

        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens.
        /// </summary>
        public static CommandGroupId New() => new CommandGroupId(Guid.NewGuid().ToString("N"));

        public static CommandGroupId Parse(string value) => value == null ? Empty : new CommandGroupId(value);

        public override string ToString() => Value;

        /// <summary>
        /// Ordinal string equality; GetHashCode maps a null Value to 0 to stay consistent with it.
        /// </summary>
        public bool Equals(CommandGroupId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is CommandGroupId id && Equals(id);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public static bool operator ==(CommandGroupId left, CommandGroupId right) => left.Equals(right);

        public static bool operator !=(CommandGroupId left, CommandGroupId right) => !left.Equals(right);
    }
    
    public class CommandsBatch
    {
        public string Id { get; }

        public IEnumerable<ICommand> Commands { get; }

        public CommandsBatch(string id, IEnumerable<ICommand> commands)
        {
            Id = id;
            Commands = commands;
        }
    }
}
