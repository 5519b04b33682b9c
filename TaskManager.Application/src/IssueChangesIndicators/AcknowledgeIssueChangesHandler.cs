/*
 * Obsolete handler whose Handle is empty, so an AcknowledgeIssueChanges command is accepted and
 * nothing is loaded or saved.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

[Obsolete]
public class AcknowledgeIssueChangesHandler : IHandleCommand<AcknowledgeIssueChanges>
{
    public AcknowledgeIssueChangesHandler()
    {
    }

    public void Handle(AcknowledgeIssueChanges command)
    {
    }
}
