/*
 * Internal domain assertion failure that quotes the rejected alias value in its message.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Users;

internal class InvalidAlias : DomainAssertionException
{
	public InvalidAlias(string value) : base($"Invalid alias '{value}'")
	{
	}
}
