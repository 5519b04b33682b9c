/*
 * Domain assertion failure for an alias that is too long; the message states the maximum length it
 * is given.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Users;

public class AliasLengthExceeded : DomainAssertionException
{
	public AliasLengthExceeded(int maxLength) : base($"Alias length exceeded, maximum length is {maxLength}")
	{
	}
}
