/*
 * Carries the attachment of an issues list to a whole workgroup, keeping the list's identifier and
 * name but no editor or time.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class WorkgroupIssuesListAttachedV1 : DomainEvent
{
    public WorkgroupIssuesListAttachedV1(Id<Workgroup> id, Id<IssuesList> listId, string listName)
    {
        Id = id;
        ListId = listId;
        ListName = listName;
    }

    protected WorkgroupIssuesListAttachedV1() { }
    
    public Id<Workgroup> Id { get; protected set; }
    public Id<IssuesList> ListId { get; protected set; }
    public string ListName { get; protected set; }
}
