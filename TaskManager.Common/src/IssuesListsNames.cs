/*
 * Names of the issue lists, with a case-insensitive lookup that returns the canonical spelling.
 * ListsNames yields nine of them in a fixed order. Search is known only to the lookup.
 */
namespace TaskManager.Common;

public static class IssuesListsNames
{
    public static IEnumerable<string> ListsNames =>
    [
        Later,
        Delegated,
        Delayed,
        Resolved,
        Soon,
        Tomorrow,
        Today,
        MyIssues,
        Unplanned
    ];
    public const string Later = "Later";
    public const string Delegated = "Delegated";
    public const string Delayed = "Delayed";
    public const string Resolved = "Resolved";
    private const string Search = "Search";
    public const string Soon = "Soon";
    public const string Tomorrow = "Tomorrow";
    public const string Today = "Today";
    public const string MyIssues = "MyIssues";
    public const string Unplanned = "Unplanned";

    /// <summary>
    /// Keys are the lowercased names and values are the canonical spellings, including the private
    /// Search.
    /// </summary>
    private static readonly IDictionary<string, string> IssuesListNames = new Dictionary<string, string>
    {
        [NormalizeName(Delayed)] = Delayed,
        [NormalizeName(Delegated)] = Delegated,
        [NormalizeName(Resolved)] = Resolved,
        [NormalizeName(Search)] = Search,
        [NormalizeName(Later)] = Later,
        [NormalizeName(Soon)] = Soon,
        [NormalizeName(Tomorrow)] = Tomorrow,
        [NormalizeName(Today)] = Today,
        [NormalizeName(MyIssues)] = MyIssues,
        [NormalizeName(Unplanned)] = Unplanned,
    };

    public static string? GetListName(string? name)
    {
        if (name is null)
        {
            return null;
        }
        var normalized = NormalizeName(name);
        // Lowercases using the current culture: "TODAY" returns "Today". An unlisted name such as
        // "Archive" comes back unchanged rather than being rejected.
        return IssuesListNames.TryGetValue(normalized,out var value) ? value : name;
    }

    private static string? NormalizeName(string? name)
    {
        return name?.ToLower();
    }
}
