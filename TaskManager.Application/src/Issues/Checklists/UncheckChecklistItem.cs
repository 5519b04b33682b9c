/*
 * Unchecks one checklist item on an issue. The handler resolves the editor as a collaborator,
 * loads the issue, finds the item by id, calls Uncheck as that editor and saves the issue with the
 * command.
 */
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues.Checklists;

public class UncheckChecklistItem : Command
{
    public Id<ChecklistItem> Id { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
}

public class UncheckChecklistItemHandler : IHandleCommand<UncheckChecklistItem>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;

    public UncheckChecklistItemHandler(IIssuesRepository issues,
                                       ICollaboratorsRepository collaborators)
    {
        _issues = issues;
        _collaborators = collaborators;
    }

    public void Handle(UncheckChecklistItem command)
    {
        var editor = _collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));        
        
        var issue = _issues.GetById(command.IssueId);
        // Single throws when the id matches no item or more than one item, which stops the command
        // before the save.
        var checklistItem = issue.ChecklistItems.Single(x => x.Id == command.Id);
        
        // Unlike the check handler, the save here does not depend on the outcome of Uncheck, and
        // no activity entry is written.
        checklistItem.Uncheck(editor);
        
        _issues.Save(issue, command);
    }        
}
