namespace TaskManager.Common.Exceptions;

/// <summary>
/// The user has no right to do this; the API answers it with 403.
/// </summary>
public class InvalidPermissions : DomainAssertionException
{
    public InvalidPermissions()
    {
    }

    public InvalidPermissions(string message) : base(message)
    {
    }
}
