/*
 * Two fixed sets of list names, one per mode. The advanced set holds eight names, every list
 * except MyIssues. The simple set holds MyIssues, Delayed, Delegated and Resolved.
 */
namespace TaskManager.Common;

public static class IssuesListsVisibility
{
    public static readonly IReadOnlyCollection<string> AdvancedModeLists =
    [
        IssuesListsNames.Unplanned,
        IssuesListsNames.Later,
        IssuesListsNames.Today,
        IssuesListsNames.Tomorrow,
        IssuesListsNames.Soon,
        IssuesListsNames.Delayed,
        IssuesListsNames.Delegated,
        IssuesListsNames.Resolved,
    ];

    public static readonly IReadOnlyCollection<string> SimpleModeLists =
    [
        IssuesListsNames.MyIssues,
        IssuesListsNames.Delayed,
        IssuesListsNames.Delegated,
        IssuesListsNames.Resolved
    ];
}
