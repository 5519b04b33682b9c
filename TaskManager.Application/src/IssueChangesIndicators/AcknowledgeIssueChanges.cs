/*
 * Obsolete command type with no data; its protected constructor means it cannot be created with
 * new from outside.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

[Obsolete]
public class AcknowledgeIssueChanges : Command
{
    protected AcknowledgeIssueChanges()
    {
    }
}
