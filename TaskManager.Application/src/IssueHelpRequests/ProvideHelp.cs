/*
 * Records that a user helped on an issue. The handler loads the issue, the editor's help-request
 * role and the issue's help requests. When ProvideHelp accepts the editor, it saves the help
 * requests and then appends a help-provided entry to the issue's activity stream, with both saves
 * under the same command.
 */
using TaskManager.Application.IssueActivities;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueHelpRequests;

public class ProvideHelp : Command
{
   public Id<Issue> IssueId { get; set; }
   public Id<User> EditorId { get; set; }
}

public class ProvideHelpHandler : IHandleCommand<ProvideHelp>
{
   private readonly IIssuesRepository _issues;
   private readonly IUserRolesRepository _userRoles;
   private readonly IIssueHelpRequestsRepository _helpRequests;
   private readonly IIssueActivityStreamRepository _activityStreams;

   public ProvideHelpHandler(IIssuesRepository issues, IIssueHelpRequestsRepository helpRequests, IIssueActivityStreamRepository activityStreams, IUserRolesRepository userRoles)
   {
      _issues = issues;
      _helpRequests = helpRequests;
      _activityStreams = activityStreams;
      _userRoles = userRoles;
   }

   public void Handle(ProvideHelp command)
   {
      // The issue is read only for its AssigneeId, which the activity entry records beside the
      // editor id.
      var issue = _issues.GetById(command.IssueId);
      var editor = _userRoles.GetHelpRequestEditor(command.EditorId, command.IssueId);
      var helpRequests = _helpRequests.GetForIssue(command.IssueId);

      if (helpRequests.ProvideHelp(editor))
      {
         _helpRequests.Save(helpRequests, command);

         // The activity stream is loaded and written only after ProvideHelp returns true, so a
         // refused attempt leaves the stream unchanged.
         var activityStream = _activityStreams.GetForIssue(command.IssueId);
         activityStream.AddHelpProvided(command.EditorId, issue.AssigneeId);
         _activityStreams.Save(activityStream, command);
      }
   }
}
