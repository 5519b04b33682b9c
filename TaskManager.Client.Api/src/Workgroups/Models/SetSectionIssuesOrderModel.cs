/*
 * Request body listing a section's issues in their new order.
 */
using TaskManager.Common;

namespace TaskManager.Client.Api.Workgroups.Models;

public class SetSectionIssuesOrderModel
{
    public IEnumerable<Id<Domain.Issues.Issue>> OrderedIssues { get; set; } = default!;
}
