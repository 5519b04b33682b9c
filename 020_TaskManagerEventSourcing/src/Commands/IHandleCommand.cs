namespace TaskManager.EventSourcing.Commands
{
    /// <summary>
    /// Typed command handler.
    /// </summary>
    public interface IHandleCommand<in TCommand> : IHandleCommand
    {
        void Handle(TCommand command);
    }
}
