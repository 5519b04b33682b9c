/*
 * Input bundle for creating a cycle: id, owner, issue, creation time, interval and optional due
 * date shift, with subclasses adding type-specific settings.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues.Providers;

namespace TaskManager.Domain.Cycles;

public class CycleParameters
{
    public Id<Cycle> Id { get; set; } = null!;
    public Collaborator Owner { get; set; } = null!;
    public IIssue Issue { get; set; } = null!;
    public DateTime CreationTime { get; set; }
    public int Interval { get; set; }
    public int? DueDateShift { get; set; }
}
