/*
 * Availability of an issue, with Pending as the zero default value.
 */
namespace TaskManager.Domain.IssueListsAssignations;

public enum IssueAvailability
{
    Pending = 0,
    Available = 1,
    Unavailable = 2,
}
