/*
 * Exception with a fixed "too big" message for oversized avatars, marked as a domain assertion
 * through IDomainAssertionException.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Infrastructure.Avatars;

public class AvatarSizeException : Exception, IDomainAssertionException
{
    public AvatarSizeException() : base("Avatar size is too big")
    {
    }
}
