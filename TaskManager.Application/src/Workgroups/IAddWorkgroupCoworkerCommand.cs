/*
 * Describes the data a command carries to add a coworker to a workgroup: the target workgroup, the
 * editing user, and the new member's id, display names, email address and avatar.
 */
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Application.Workgroups
{
	public interface IAddWorkgroupCoworkerCommand : ICommand
	{
		Id<Workgroup> WorkgroupId { get; }
		Id<User> EditorId { get; }
		Id<User> MemberId { get; }
		string MemberDisplayName { get; }
		string MemberOriginalDisplayName { get; }
		string MemberEmailAddress { get; }
		string MemberAvatarPath { get; }
		string MemberAvatarVariant { get; }
	}
}
