/*
 * One computed or recorded occurrence of a cycle: its date, the next occurrence date, per-user
 * reminder times, an optional due date and its number. Id joins the cycle id and the number with a
 * colon, so number 3 gives the cycle id followed by ":3".
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Cycles;

public class CycleOccurence
{
    public DateTime Date { get; private set; }
    
    public DateTime NextOccurenceDate { get; private set; }
    
    public IDictionary<Id<User>, DateTime> Reminders { get; private set; } = null!;
    
    public DateTime? DueDate { get; private set; }
    
    public Id<Cycle> CycleId { get; private set; } = null!;
    
    public int Number { get; private set; }
    
    public string Id { get; private set; } = null!;

    public CycleOccurence(DateTime date, DateTime nextOccurenceDate, IDictionary<Id<User>,DateTime> reminders, TaskManager.Common.Types.DateOnly? dueDate, Id<Cycle> cycleId, int number)
    {
        Date = date;
        Reminders = reminders;
        // The due date arrives as the common DateOnly type and is kept as a DateTime, or null.
        DueDate = dueDate?.ToDateTime();
        CycleId = cycleId;
        Number = number;
        NextOccurenceDate = nextOccurenceDate;
        Id = $"{cycleId}:{number}";
    }

    protected CycleOccurence() // for serialization
    {
    }
}
