/*
 * Marks an issue as removed from a user's lists once the issue is deleted or can no longer be
 * loaded. The handler checks the issue, looks up the profile user's lists assignation for it,
 * records the removal time carried by the command, and saves the assignation.
 */
using System;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

public class RemoveIssueFromLists : Command
{
   public Id<Issue> IssueId { get; set; }
   /// <summary>
   /// Supplied by the sender rather than read from a clock, so the recorded removal time is
   /// whatever the command carries.
   /// </summary>
   public DateTime RemovedAt { get; set; }
}

public class RemoveIssueFromListsHandler : IHandleCommand<RemoveIssueFromLists>
{
   private readonly UserProfile _userScope;
   private readonly IIssuesRepository _issues;
   private readonly IIssueListsAssignationRepository _issueListsAssignationTrackers;
   private readonly IIssueListsAssignationRepository _listsAssignations;

   public RemoveIssueFromListsHandler(UserProfile userScope, IIssuesRepository issues,
      IIssueListsAssignationRepository issueListsAssignationTrackers,
      IIssueListsAssignationRepository listsAssignations)
   {
      _userScope = userScope;
      _issues = issues;
      _issueListsAssignationTrackers = issueListsAssignationTrackers;
      _listsAssignations = listsAssignations;
   }

   public void Handle(RemoveIssueFromLists command)
   {
      var issue = _issues.GetById(command.IssueId);
      // A live issue is left alone, so only deleted issues, or ones that no longer load, are
      // removed from lists.
      if (issue != null && !issue.IsDeleted) return;

      var issueId = command.IssueId;
      var issueListAssignation = _listsAssignations.GetForIssue(_userScope.UserId, issueId);
      // With no assignation for this user and issue there is nothing to mark, so the handler ends
      // without saving.
      if (issueListAssignation == null) return;

      issueListAssignation.MarkIssueRemoved(command.RemovedAt);
      _issueListsAssignationTrackers.Save(issueListAssignation, command);
   }
}
