/*
 * Redirects the NewThings list name to Today in Advanced mode and to MyIssues otherwise; any other
 * name passes through unchanged.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.ReadModel.Issues.Queries;

public static class NewThingsBackwardCompatibility
{
    public const string NewThingsListName = "NewThings";

    public static string GetTargetListName(string listName, string managementMode)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(listName, nameof(listName));
        Assert.ArgumentNotNull<ArgumentRequired>(managementMode, nameof(managementMode));

        // Case-insensitive, so "newthings" is redirected as well.
        if (string.Compare(NewThingsListName, listName, StringComparison.OrdinalIgnoreCase) != 0)
        {
            return listName;
        }

        // The mode comparison is exact and case-sensitive: "advanced" yields MyIssues.
        return managementMode == "Advanced" ? "Today" : "MyIssues";
    }
}
