/*
 * Obsolete handler whose Handle is empty, so a CheckIssueListChanged command is accepted and has
 * no effect.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

[Obsolete]
public class CheckIssueListChangedHandler : IHandleCommand<CheckIssueListChanged>
{
    public CheckIssueListChangedHandler()
    {
    }

    public void Handle(CheckIssueListChanged command)
    {
    }
}
