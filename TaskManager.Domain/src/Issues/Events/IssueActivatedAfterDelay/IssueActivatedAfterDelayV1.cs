/*
 * An event recording an issue that becomes active again after a delay. It keeps the editor, the
 * issue and the state at that moment, implements both IIssueEvent and IChangeIssueNotifications,
 * and GetIssueId returns IssueId.
 */
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.IssueActivatedAfterDelay;

public class IssueActivatedAfterDelayV1 : DomainEvent, IIssueEvent, IChangeIssueNotifications
{
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public IssueState State { get; protected set; }

    protected IssueActivatedAfterDelayV1() { }

    /// <summary>
    /// The parameters take the editor id first, then the issue id and the state, while several
    /// other issue events here take the issue id first.
    /// </summary>
    public IssueActivatedAfterDelayV1(Id<User> editorId, Id<Issue> issueId, IssueState state)
    {
        EditorId = editorId;
        IssueId = issueId;
        State = state;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
