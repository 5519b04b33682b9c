/*
 * Sources of a list assignation change. Values are implicit, starting at User = 0.
 */
namespace TaskManager.Domain.IssueListsAssignations;

public enum ListAssignationChangeSource
{
    User,
    DueDate,
    Automat,
}
