namespace TaskManager.Common.Exceptions;

/// <summary>
/// The operation is not allowed in the current state.
/// </summary>
public class InvalidOperation : DomainAssertionException
{
    public InvalidOperation()
    {
    }

    public InvalidOperation(string message) : base(message)
    {
    }
}
