namespace TaskManager.EventSourcing.Commands
{
    /// <summary>
    /// Status of a single queued command as reported by ICheckCommandsStatus.
    /// </summary>
    public class CommandInfo
    {
        public CommandInfo(string commandId, CommandStatus status)
        {
            CommandId = commandId;
            Status = status;
        }

        public string CommandId { get; }

        public CommandStatus Status { get; }
    }

    public enum CommandStatus
    {
        Pending,
        /// <summary>The name some callers use for Pending.</summary>
        Queued = Pending,
        Executed,
        /// <summary>The name some callers use for Executed.</summary>
        Completed = Executed,
        Failed,
        /// <summary>The name some callers use for Failed.</summary>
        Errored = Failed,
        /// <summary>The name some callers use for Failed.</summary>
        Removed = Failed
    }
}
