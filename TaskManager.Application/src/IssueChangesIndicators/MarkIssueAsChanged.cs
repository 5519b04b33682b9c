/*
 * Obsolete transient command that keeps its shape: issue and collaborator ids, a single event id
 * whose setter is itself marked obsolete, and a list of event ids. Its constructor is private, and
 * RemoveDuringReversal has only a private setter.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

[Obsolete]
public class MarkIssueAsChanged : Command, ITransientCommand
{
    private string _eventUniqueId;

    private MarkIssueAsChanged()
    {
    }

    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> CollaboratorId { get; set; }

    public string EventUniqueId
    {
        get { return _eventUniqueId; }
        [Obsolete("Left for backward compatibility")]
        set { _eventUniqueId = value; }
    }

    public IEnumerable<string> EventsUniqueIds { get; set; }
    public bool RemoveDuringReversal { get; private set; }
}
