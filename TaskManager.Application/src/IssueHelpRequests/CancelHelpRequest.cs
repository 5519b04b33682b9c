/*
 * Cancels a help request on an issue: the handler loads the editor's help-request role for that
 * issue and the issue's help-request aggregate, asks the aggregate to cancel, and persists the
 * aggregate only when cancellation returns true.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueHelpRequests;

public class CancelHelpRequest : Command
{
   public Id<Issue> IssueId { get; set; }
   public Id<User> EditorId { get; set; }
}

public class CancelHelpRequestHandler : IHandleCommand<CancelHelpRequest>
{
   private readonly IUserRolesRepository _userRoles;
   private readonly IIssueHelpRequestsRepository _helpRequests;

   public CancelHelpRequestHandler(IIssueHelpRequestsRepository helpRequests, IUserRolesRepository userRoles)
   {
      _helpRequests = helpRequests;
      _userRoles = userRoles;
   }

   public void Handle(CancelHelpRequest command)
   {
      var editor = _userRoles.GetHelpRequestEditor(command.EditorId, command.IssueId);
      var helpRequests = _helpRequests.GetForIssue(command.IssueId);

      // On false the handler returns without saving, so the repository sees no write for this
      // command.
      if(helpRequests.CancelHelpRequest(editor)) 
         _helpRequests.Save(helpRequests, command);
   }
}
