namespace TaskManager.Common.Exceptions;

/// <summary>
/// Base for exceptions that report a broken domain rule.
/// </summary>
public class DomainAssertionException : Exception, IDomainAssertionException
{
    public DomainAssertionException()
    {
    }

    public DomainAssertionException(string message) : base(message)
    {
    }
}
