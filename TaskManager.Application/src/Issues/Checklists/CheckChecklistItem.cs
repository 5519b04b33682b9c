/*
 * Marks a checklist item as checked and records the change in the issue's activity stream. The
 * handler resolves the editor as a collaborator, finds the item on the issue and calls Check. The
 * issue and then the activity stream are saved only when Check returns true. The activity entry
 * holds the editor, the item id and the item's title.
 */
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues.Checklists;

public class CheckChecklistItem : Command
{
    public Id<ChecklistItem> Id { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
}

public class CheckChecklistItemHandler : IHandleCommand<CheckChecklistItem>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueActivityStreamRepository _activityStreams;

    public CheckChecklistItemHandler(IIssuesRepository issues,
                                     ICollaboratorsRepository collaborators,
                                     IIssueActivityStreamRepository activityStreams)
    {
        _issues = issues;
        _collaborators = collaborators;
        _activityStreams = activityStreams;
    }

    public void Handle(CheckChecklistItem command)
    {
        var editor = _collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));        
        
        var issue = _issues.GetById(command.IssueId);
        // Single throws when the id matches no item or several items, which ends the command
        // before any save.
        var checklistItem = issue.ChecklistItems.Single(x => x.Id == command.Id);

        // When Check returns false, nothing is saved and no activity entry is written.
        if (checklistItem.Check(editor))
        {
            _issues.Save(issue, command);
            
            var activityStream = _activityStreams.GetForIssue(command.IssueId);
            
            activityStream.AddChecklistItemChecked(editor.UserId, checklistItem.Id, checklistItem.Title);
            
            _activityStreams.Save(activityStream, command);
        }
    }        
}
