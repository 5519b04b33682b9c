/*
 * Carries the attachment of an issues list to a workgroup section, naming the editor, the section,
 * the list and the time it was set.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class SectionIssuesListAttachedV1 : DomainEvent
{
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public Id<WorkgroupSection> SectionId { get; protected set; }
    public Id<IssuesList> ListId { get; protected set; }
    /// <summary>
    /// The list's name is stored next to its identifier, so a reader of this event has the name
    /// without looking the list up.
    /// </summary>
    public string ListName { get; protected set; }
    public DateTime SetAt { get; protected set; }
    
    protected SectionIssuesListAttachedV1() { }
    
    public SectionIssuesListAttachedV1(Id<Workgroup> workgroupId, Id<User> editorId, Id<WorkgroupSection> sectionId, Id<IssuesList> listId, string listName, DateTime setAt)
    {
        WorkgroupId = workgroupId;
        EditorId = editorId;
        SectionId = sectionId;
        ListId = listId;
        ListName = listName;
        SetAt = setAt;
    }
}
