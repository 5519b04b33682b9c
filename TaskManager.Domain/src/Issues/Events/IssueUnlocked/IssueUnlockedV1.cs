/*
 * Domain event holding an issue id, an editor id and a project issue lock, all set by its public
 * constructor. Its interfaces expose the issue id to issue-event and remote list assignation
 * consumers.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueUnlocked;

public class IssueUnlockedV1 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> EditorId { get; protected set; }

    public ProjectIssueLock Lock { get; protected set; }

    public IssueUnlockedV1(Id<Issue> issueId, Id<User> editorId, ProjectIssueLock @lock)
    {
        IssueId = issueId;
        EditorId = editorId;
        Lock = @lock;
    }

    /// <summary>
    /// Parameterless form for subclasses or reflection; every property stays at its default.
    /// </summary>
    protected IssueUnlockedV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
