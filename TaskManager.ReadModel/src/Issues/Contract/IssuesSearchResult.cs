/*
 * Holds the issue data returned by an issue search.
 */
using System.Collections.Generic;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Issues.Contract;

public class IssuesSearchResult
{
    public IReadOnlyCollection<IssueData> IssuesData { get; set; }
}
