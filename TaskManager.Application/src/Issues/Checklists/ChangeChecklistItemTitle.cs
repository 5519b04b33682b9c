/*
 * Renames one checklist item of an issue. The handler checks that the editor is a collaborator and
 * loads the issue. It finds the item by id among the issue's checklist items, changes its title as
 * that editor and saves the issue with the command.
 */
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues.Checklists;

public class ChangeChecklistItemTitle : Command
{
    public Id<ChecklistItem> Id { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }

    public string Title { get; set; }
}

public class ChangeChecklistItemTitleHandler : IHandleCommand<ChangeChecklistItemTitle>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;

    public ChangeChecklistItemTitleHandler(IIssuesRepository issues,
                                           ICollaboratorsRepository collaborators)
    {
        _issues = issues;
        _collaborators = collaborators;
    }

    public void Handle(ChangeChecklistItemTitle command)
    {
        var editor = _collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));        
        
        var issue = _issues.GetById(command.IssueId);
        // Single throws InvalidOperationException when no item, or more than one item, has this
        // id, so an unknown item id stops the command before anything is saved.
        var checklistItem = issue.ChecklistItems.Single(x => x.Id == command.Id);     
        
        checklistItem.ChangeTitle(editor, command.Title);
        
        _issues.Save(issue, command);
    }        
}
