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
        Executed,
        Failed
    }
}
