/*
 * Pairs a user id with a virtual flag and bases equality and hashing on the user id alone, so two
 * instances with the same id but different IsVirtual values compare equal and share a hash.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Users;


public class UserInfo : IEquatable<UserInfo>
{
	public Id<User> UserId { get; }
	public bool IsVirtual { get; }

	public UserInfo(Id<User> userId, bool isVirtual)
	{
		UserId = userId;
		IsVirtual = isVirtual;
	}

	public bool Equals(UserInfo? other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		return UserId.Equals(other.UserId);
	}

	public override bool Equals(object? obj)
	{
		if (obj is null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		// Only this overload requires the exact runtime type; the typed Equals above also accepts
		// a subclass instance.
		if (obj.GetType() != GetType())
		{
			return false;
		}

		return Equals((UserInfo)obj);
	}

	public override int GetHashCode()
	{
		return UserId.GetHashCode();
	}
}
