namespace TaskManager.Common.Exceptions;

/// <summary>
/// A required argument is missing or empty; the message names it.
/// </summary>
public class ArgumentRequired : DomainAssertionException
{
    public ArgumentRequired()
    {
    }

    public ArgumentRequired(string message) : base(message)
    {
    }
}
