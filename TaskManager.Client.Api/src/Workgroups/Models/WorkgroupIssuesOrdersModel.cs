/*
 * Request body mapping each issue id to its sort position.
 */
using TaskManager.Common;

namespace TaskManager.Client.Api.Workgroups.Models;

public class WorkgroupIssuesOrdersModel
{
    public IDictionary<Id<Domain.Issues.Issue>, int> IssuesSortOrders { get; set; } = default!;
}
