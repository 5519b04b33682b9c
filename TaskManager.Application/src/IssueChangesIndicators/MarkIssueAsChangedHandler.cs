/*
 * Obsolete handler kept for backward compatibility; its Handle is empty, so MarkIssueAsChanged
 * commands still have a handler and change nothing.
 */
using TaskManager.Application.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

[Obsolete("Left for backward compatibility")]
public class MarkIssueAsChangedHandler : IHandleCommand<MarkIssueAsChanged>
{
    public MarkIssueAsChangedHandler()
    {
    }

    public void Handle(MarkIssueAsChanged command)
    {
    }
}
