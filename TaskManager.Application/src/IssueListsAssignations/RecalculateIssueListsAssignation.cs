/*
 * Recomputes one issue's list placement on request, delegating to the list assignation service
 * with the current application time.
 */
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

public class RecalculateIssueListsAssignation : Command
{
   public Id<User> OwnerUserId { get; set; }
   public Id<Issue> IssueId { get; set; }
}

public class RecalculateIssueListsAssignationHandler : IHandleCommand<RecalculateIssueListsAssignation>
{
   private readonly IssueListsAssignationService _issueListsAssignationsService;
   private readonly IIssuesRepository _issues;

   public RecalculateIssueListsAssignationHandler(IssueListsAssignationService issueListsAssignationsService,
      IIssuesRepository issues)
   {
      _issueListsAssignationsService = issueListsAssignationsService;
      _issues = issues;
   }

   public void Handle(RecalculateIssueListsAssignation command)
   {
      var issue = _issues.GetById(command.IssueId);
      // A missing issue is treated as deleted through the null-coalescing default, so in both
      // cases the handler returns without recalculating.
      if (issue?.IsDeleted ?? true) return;

      // OwnerUserId is passed as the editor id, while the lists recalculated belong to the user in
      // the service's injected profile.
      _issueListsAssignationsService.RecalculateListAssignation(command.OwnerUserId, issue, ApplicationTime.UtcNow, command);
   }
}
