/*
 * List names an issue shows in for one user; the parameterless constructor gives none and marks
 * the user as no collaborator.
 */
namespace TaskManager.Domain.Issues;

public readonly struct IssueListsInfo(IReadOnlyCollection<string> listNames)
{
    public IReadOnlyCollection<string> ListNames { get; } = listNames;
    public bool IsUserIssueCollaborator { get; } = true;

    public IssueListsInfo() : this(listNames: new List<string>())
    {
        IsUserIssueCollaborator = false;
    }
}
