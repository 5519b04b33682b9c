using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Users;

/// <summary>
/// Raised when someone other than the user's owner tries to edit the user.
/// </summary>
public class UserEditorRequired : InvalidPermissions
{
	public UserEditorRequired(Id<User> userId, string editorUserId) : base($"User {editorUserId} cannot edit user {userId}")
	{
	}
}
