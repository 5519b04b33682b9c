/*
 * Event that closes an IssuePings stream; through IArchiveStream it exposes StreamId as the Value
 * of Id. IssuePings.Archive fills Version with its UnmutatedVersion.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

public class IssuePingsArchivedV1 : DomainEvent, IArchiveStream
{
    public Id<IssuePings> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public int Version { get; protected set; }
    public string StreamId => Id.Value;

    protected IssuePingsArchivedV1()
    {
    }

    public IssuePingsArchivedV1(Id<IssuePings> id, int version, Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
        Version = version;
    }
}
