namespace TaskManager.Common.Exceptions;

/// <summary>
/// An object would be left in an invalid state.
/// </summary>
public class InvalidObjectState : DomainAssertionException
{
    public InvalidObjectState()
    {
    }

    public InvalidObjectState(string message) : base(message)
    {
    }
}
