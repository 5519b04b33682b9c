/*
 * Event carrying a new IssueListAssignationData for one assignation; the aggregate's handler for
 * it is empty, so replaying it alters none of its fields.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class IssueListAssignationDataChangedV1 : DomainEvent
{
    public Id<IssueListsAssignation> Id { get; protected set; }
    
    public IssueListAssignationData Data { get; protected set; }
    
    protected IssueListAssignationDataChangedV1()
    {
        
    }
    
    public IssueListAssignationDataChangedV1(Id<IssueListsAssignation> id, IssueListAssignationData data)
    {
        Id = id;
        Data = data;
    }
}
