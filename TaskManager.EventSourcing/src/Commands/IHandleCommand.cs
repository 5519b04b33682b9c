namespace TaskManager.EventSourcing.Commands
{
    /// <summary>
    /// Untyped handler, so a handler can be created for a command type known only at run time.
    /// </summary>
    public interface IHandleCommand
    {
    }

    /// <summary>
    /// Typed command handler.
    /// </summary>
    public interface IHandleCommand<in TCommand> : IHandleCommand
    {
        void Handle(TCommand command);
    }
}
