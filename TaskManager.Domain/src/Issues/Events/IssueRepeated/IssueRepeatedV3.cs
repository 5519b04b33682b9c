/*
 * Event data for one repetition of an issue in a cycle, carrying the occurrence details, the
 * target state, the due date, and the next occurrence's due date and reminders; GetIssueId serves
 * IIssueEvent. One constructor reads occurrence objects and a project DateOnly due date. The other
 * takes loose values with a source event.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Issues.Events.IssueRepeated;

public class IssueRepeatedV3 : DomainEvent, IIssueEvent, IChangeIssueNotifications
{
    public Id<Cycle> CycleId { get; protected set; } = null!;

    public int CycleOccurenceNumber { get; protected set; }

    public string CycleOccurenceId { get; protected set; } = null!;

    public DateTime CycleOccurenceDate { get; protected set; }

    public IssueState TargetState { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = null!;

    public DateTime? DueDate { get; protected set; }

    public DateTime? NextOccurenceDueDate { get; protected set; }

    public IDictionary<Id<User>, DateTime>? NextOccurenceReminders { get; protected set; }

    protected IssueRepeatedV3() { }

    public IssueRepeatedV3(Id<Issue> IssueId, CycleOccurence CycleOccurence, CycleOccurence? NextCycleOccurence, IssueState targetState, DateOnly? DueDate)
    {
        // The parameter is named IssueId like the property, so the this. prefix is required;
        // without it the parameter would be assigned to itself.
        this.IssueId = IssueId;
        CycleId = CycleOccurence.CycleId;
        CycleOccurenceDate = CycleOccurence.Date;
        CycleOccurenceNumber = CycleOccurence.Number;
        CycleOccurenceId = CycleOccurence.Id;
        TargetState = targetState;
        // DateOnly here is the TaskManager.Common.Types alias. A null due date stays null;
        // otherwise ToDateTime converts it.
        this.DueDate = DueDate?.ToDateTime();
        if(NextCycleOccurence != null)
        {
            NextOccurenceDueDate = NextCycleOccurence.DueDate;
            NextOccurenceReminders = NextCycleOccurence.Reminders;
        }
    }
    
    public IssueRepeatedV3(IDomainEvent domainEvent, Id<Issue> issueId, Id<Cycle> cycleId, 
        int occurenceNumber, string occurenceId, 
        IssueState targetState, DateTime? dueDate)
    {
        // Runs before the field assignments below. This path never sets CycleOccurenceDate, and it
        // leaves both next-occurrence properties null.
        CloneCommonProperties(domainEvent);
        IssueId = issueId;
        CycleId = cycleId;
        CycleOccurenceNumber = occurenceNumber;
        CycleOccurenceId = occurenceId;
        TargetState = targetState;
        DueDate = dueDate;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
