/*
 * Event data for one repetition of an issue in a cycle: the occurrence's number, ID and date, the
 * state the issue moves to, its due date, and the next occurrence's due date and reminders. Two
 * obsolete constructors fill it. One reads occurrence objects; the other takes loose values plus a
 * source event.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRepeated;

public class IssueRepeatedV2 : DomainEvent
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

    protected IssueRepeatedV2() { }

    [Obsolete("Use IssueRepeatedV3 instead")]
    public IssueRepeatedV2(Id<Issue> issueId, CycleOccurence occurence, CycleOccurence? nextOccurence, 
        IssueState targetState, DateTime? dueDate)
    {
        IssueId = issueId;
        CycleId = occurence.CycleId;
        CycleOccurenceDate = occurence.Date;
        CycleOccurenceNumber = occurence.Number;
        CycleOccurenceId = occurence.Id;
        TargetState = targetState;
        DueDate = dueDate;
        // When there is no next occurrence, NextOccurenceDueDate and NextOccurenceReminders are
        // left null.
        if(nextOccurence != null)
        {
            NextOccurenceDueDate = nextOccurence.DueDate;
            NextOccurenceReminders = nextOccurence.Reminders;
        }
    }
    
    [Obsolete("Use IssueRepeatedV3 instead")]
    public IssueRepeatedV2(IDomainEvent domainEvent, Id<Issue> issueId, Id<Cycle> cycleId, 
        int occurenceNumber, string occurenceId, 
        IssueState targetState, DateTime? dueDate)
    {
        // The base CloneCommonProperties call runs before the issue fields are assigned. This path
        // never sets CycleOccurenceDate, so it stays default(DateTime), and both next-occurrence
        // properties stay null.
        CloneCommonProperties(domainEvent);
        IssueId = issueId;
        CycleId = cycleId;
        CycleOccurenceNumber = occurenceNumber;
        CycleOccurenceId = occurenceId;
        TargetState = targetState;
        DueDate = dueDate;
    }
}
