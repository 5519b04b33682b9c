namespace TaskManager.EventSourcing.Commands
{
    /// <summary>
    /// Untyped validator, so validators can be created for a command type known only at run time.
    /// </summary>
    public interface IValidateCommand
    {
    }

    /// <summary>
    /// Typed validator; CommandsBus calls Validate for each command before any is queued.
    /// </summary>
    public interface IValidateCommand<in TCommand> : IValidateCommand
        where TCommand : ICommand
    {
        void Validate(TCommand command);
    }
}
