/*
 * Invalid-operation error raised when the display name of a user other than one's own is changed.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Users;

public class CanChangeOnlyOwnDisplayName : InvalidOperation
{
	public CanChangeOnlyOwnDisplayName() : base("Can change display name only for own user")
	{
	}
}
