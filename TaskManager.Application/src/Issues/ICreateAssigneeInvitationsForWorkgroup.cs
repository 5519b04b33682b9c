/*
 * Declares creating a direct assignee invitation for an issue within a workgroup, from an inviting
 * user to one collaborator, given issue lock info, and exposes the invitations created as a
 * read-only collection.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Collaborators;
using System.Collections.Generic;
namespace TaskManager.Application.Issues;
public interface ICreateAssigneeInvitationsForWorkgroup
{
  IssueAssigneeInvitation CreateDirectAssigneeInvitation(
    Workgroup workgroup,
    Id<User> inviterUserId,
    Id<Issue> issueId, IProvideIssueLockInfo @lock, Collaborator directAssignee);
  IReadOnlyCollection<IssueAssigneeInvitation> CreatedInvitations { get; }
}
