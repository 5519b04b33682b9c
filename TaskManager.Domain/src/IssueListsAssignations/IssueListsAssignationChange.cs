/*
 * Record of one list-set change, holding the lists before and after and when it occurred; its
 * setters are private, so callers can only read them.
 */
namespace TaskManager.Domain.IssueListsAssignations;

public class IssueListsAssignationChange(IEnumerable<string> oldLists, IEnumerable<string> newLists, DateTime changeTime)
{
    public  IEnumerable<string> OldLists { get; private set; } = oldLists;
    
    public IEnumerable<string> NewLists { get; private set; } = newLists;

    public DateTime OccurredAt { get; private set; } = changeTime;
}
