/*
 * Adds a checklist item to an issue on behalf of a collaborator. The handler resolves the editor
 * from the collaborators repository and loads the issue. The issue then creates the item with the
 * caller's id, title and optional sort order, and the issue is saved with the command.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues.Checklists;

public class AddChecklistItem : Command
{
    public Id<ChecklistItem> Id { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }

    public string Title { get; set; }
    public int? SortOrder { get; set; }
    public bool IsChecked { get; set; }
}

public class AddChecklistItemHandler : IHandleCommand<AddChecklistItem>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;

    public AddChecklistItemHandler(IIssuesRepository issues,
                                   ICollaboratorsRepository collaborators)
    {
        _issues = issues;
        _collaborators = collaborators;
    }

    public void Handle(AddChecklistItem command)
    {
        var editor = _collaborators.GetByUserId(command.EditorId);
        // An EditorId with no collaborator fails here, before the issue is loaded, so nothing is
        // changed or saved.
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));        
        
        var issue = _issues.GetById(command.IssueId);
        // The item is always created unchecked, and a null SortOrder is passed to the issue as is.
        issue.AddChecklistItem(editor, command.Id, command.Title, command.SortOrder, isChecked: false);
        
        _issues.Save(issue, command);
    }        
}
