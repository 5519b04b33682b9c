/*
 * Kind of delay removed when an issue is marked active. Infinite is the zero value.
 */
namespace TaskManager.Domain.Issues.Events.IssueMarkedAsActive;

public enum RemovedDelay
{
    Infinite = 0,
    DateBased = 1,
}
