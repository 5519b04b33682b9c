/*
 * Declares an attempt to resolve an issue at a given time, with the editor, their roles, the help
 * request, activity stream, assignee invitation and workgroup association supplied by the caller;
 * the bool reports whether it succeeded.
 */
using System;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.IssueActivities;
namespace TaskManager.Application.Issues;
public interface IResolveIssue
{
  bool TryResolveIssue(Issue issue, DateTime resolvedAt, Collaborator editor, IAmIssueCollaborator editorCollaborationRole, Domain.IssueHelpRequests.IssueHelpRequests helpRequest, ICanChangeHelpRequest helpRequestEditor, IssueActivityStream activityStream, IssueAssigneeInvitation assigneeInvitation, IssueWorkgroupAssociation workgroupAssociation);
}
