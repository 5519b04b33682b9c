/*
 * Declares lookups of role objects for a user: each method takes the user id plus an issue or
 * workgroup id and returns an interface for one capability, such as commenting, editing,
 * delegating or managing watchers.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Users;
namespace TaskManager.Application;
public interface IUserRolesRepository
{
  ICanCommentIssue GetIssueCommentator(Id<User> userId, Id<Issue> issueId);
  ICanManageIssueDelegation GetIssueDelegationManager(Id<User> userId, Id<Issue> issueId);
  /// <summary>
  /// The only lookup here scoped to a workgroup instead of an issue.
  /// </summary>
  ICanManageWorkgroupMembers GetWorkgroupMembersManager(Id<User> userId, Id<Workgroup> workgroupId);
  ICreateIssue GetIssueCreatorRole(Id<User> userId, Id<Issue> issueId);
  ICanPingCollaborators GetIssuePingsSender(Id<User> userId, Id<Issue> issueId);
  ICanEditIssue GetIssueEditor(Id<User> userId, Id<Issue> issueId);
  ICanManageIssueCycle GetIssueCycleManager(Id<User> userId, Id<Issue> issueId);
  /// <summary>
  /// These three return interfaces named for the user's part in the issue (requester, assignee,
  /// collaborator) rather than for an action.
  /// </summary>
  IAmIssueRequester GetIssueRequester(Id<User> userId, Id<Issue> issueId);
  IAmIssueAssignee GetIssueAssignee(Id<User> userId, Id<Issue> issueId);
  IAmIssueCollaborator GetIssueCollaborator(Id<User> userId, Id<Issue> issueId);
  ICanChangeHelpRequest GetHelpRequestEditor(Id<User> userId, Id<Issue> issueId);
  ICanManageIssueWatchers GetIssueWatchersManager(Id<User> userId, Id<Issue> issueId);
}
