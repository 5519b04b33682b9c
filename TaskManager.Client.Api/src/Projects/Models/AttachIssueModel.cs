/*
 * Holds a single issue id as the body of an attach request.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Client.Api.Projects.Models;

public class AttachIssueModel
{
    public Id<Issue> IssueId { get; set; }
}
