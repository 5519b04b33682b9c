/*
 * Declares read queries over a workgroup's issues, all scoped by workgroup id. Most of them select
 * issues by one member's role in them, such as assignee, requester, designated acceptor or
 * inviter, and return read-only collections of issue ids.
 */
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Users;
using System.Collections.Generic;
using TaskManager.Domain.Issues;
using TaskManager.Common;

namespace TaskManager.Application.Workgroups
{
	public interface IWorkgroupIssuesSelector
	{
		/// <summary>
		/// Answers only yes or no for the member within the workgroup, where the Select methods
		/// return the matching ids.
		/// </summary>
		bool HasMemberRelatedIssues(Id<User> memberId, Id<Workgroup> workgroupId);
		IReadOnlyCollection<Id<Issue>> SelectIssuesAssignedToMember(Id<User> memberId, Id<Workgroup> workgroupId);
		IReadOnlyCollection<Id<Issue>> SelectIssuesRequestedByMember(Id<User> memberId, Id<Workgroup> workgroupId);
		IReadOnlyCollection<Id<Issue>> SelectIssuesWhereMemberIsDesignatedAcceptor(Id<User> memberId, Id<Workgroup> workgroupId);
		IReadOnlyCollection<Id<Issue>> SelectIssuesWhereMemberIsInviter(Id<User> memberId, Id<Workgroup> workgroupId);
		IReadOnlyCollection<Id<Issue>> SelectAllIssues(Id<Workgroup> workgroupId);
	}
}
