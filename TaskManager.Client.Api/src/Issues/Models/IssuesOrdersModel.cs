using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents a model for updating the order of issues, including the sort order for each issue.
/// </summary>
public class IssuesOrdersModel
{
    /// <summary>
    /// Gets or sets the dictionary mapping each issue ID to their corresponding sort order.
    /// </summary>
    public IDictionary<Id<Issue>, int>? IssuesSortOrders { get; set; }
}
