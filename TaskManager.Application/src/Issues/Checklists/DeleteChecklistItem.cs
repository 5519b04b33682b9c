/*
 * Deletes a checklist item from an issue. The handler confirms that the editor is a collaborator
 * and loads the issue. It picks the item by id, has it delete itself as that editor and saves the
 * issue with the command.
 */
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues.Checklists;

public class DeleteChecklistItem : Command
{
    public Id<ChecklistItem> Id { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
}

public class DeleteChecklistItemHandler : IHandleCommand<DeleteChecklistItem>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;

    public DeleteChecklistItemHandler(IIssuesRepository issues,
                                      ICollaboratorsRepository collaborators)
    {
        _issues = issues;
        _collaborators = collaborators;
    }

    public void Handle(DeleteChecklistItem command)
    {
        var editor = _collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));        
        
        var issue = _issues.GetById(command.IssueId);
        // Single throws if the id matches no item or more than one item, so a missing item stops
        // the command before the save.
        var checklistItem = issue.ChecklistItems.Single(x => x.Id == command.Id);
        
        checklistItem.Delete(editor);
        
        _issues.Save(issue, command);
    }        
}
