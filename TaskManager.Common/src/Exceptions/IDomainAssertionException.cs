namespace TaskManager.Common.Exceptions;

/// <summary>
/// Marks an exception that reports a broken domain rule; the API answers it with 400 and its message.
/// </summary>
public interface IDomainAssertionException
{
}
