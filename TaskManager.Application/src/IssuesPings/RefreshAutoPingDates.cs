/*
 * Declares an obsolete transient command for refreshing an issue's automatic ping dates, with a
 * handler whose empty body ignores it.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Issues;

namespace TaskManager.Application.IssuesPings;

[Obsolete("Left for backward compatibility")]
public class RefreshAutoPingDates : Command, ITransientCommand
{
    protected RefreshAutoPingDates()
    {
        
    }
    
    /// <summary>
    /// RemoveDuringReversal can only be given a value here, because its setter is private.
    /// </summary>
    public RefreshAutoPingDates(bool removeDuringReversal)
    {
        RemoveDuringReversal = removeDuringReversal;
    }
    
    public Id<Issue> IssueId { get; set; } = default!;
    public bool RemoveDuringReversal { get; private set; }
}

[Obsolete("Left for backward compatibility")]
public class RefreshAutoPingDatesHandler : IHandleCommand<RefreshAutoPingDates>
{
    public void Handle(RefreshAutoPingDates command)
    {

    }
}
