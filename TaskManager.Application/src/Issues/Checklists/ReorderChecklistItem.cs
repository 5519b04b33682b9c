/*
 * Applies new sort orders to several checklist items of one issue. The handler confirms that the
 * editor is a collaborator and loads the issue. For each entry in the command, it finds the item
 * with that id and sets its sort order as the editor. The issue is then saved once.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues.Checklists;

public class ReorderChecklistItems : Command
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }

    public IEnumerable<IssueChecklistItem> ChecklistItems { get; set; }
}

public class ReorderChecklistItemHandler : IHandleCommand<ReorderChecklistItems>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;

    public ReorderChecklistItemHandler(IIssuesRepository issues,
                                       ICollaboratorsRepository collaborators)
    {
        _issues = issues;
        _collaborators = collaborators;
    }

    public void Handle(ReorderChecklistItems command)
    {
        var editor = _collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));        
        
        var issue = _issues.GetById(command.IssueId);
        
        foreach (var checklistItemData in command.ChecklistItems)
        {
            // SingleOrDefault together with the null-conditional call skips ids that match no item
            // on the issue, but it still throws if two items share an id.
            issue.ChecklistItems.SingleOrDefault(x => x.Id == checklistItemData.Id)?.SetSortOrder(editor, checklistItemData.SortOrder);
        }
        
        // The issue is saved even when no entry matched an item.
        _issues.Save(issue, command);
    }        
}
