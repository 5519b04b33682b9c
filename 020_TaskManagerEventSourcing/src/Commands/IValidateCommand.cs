namespace TaskManager.EventSourcing.Commands
{
    /// <summary>
    /// Typed validator; CommandsBus calls Validate for each command before any is queued.
    /// </summary>
    public interface IValidateCommand<in TCommand> : IValidateCommand
        where TCommand : ICommand
    {
        void Validate(TCommand command);
    }
}
