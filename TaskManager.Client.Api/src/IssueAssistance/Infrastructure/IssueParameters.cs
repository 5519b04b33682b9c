/*
 * Holds the issue details that IssueAssistant gathers for the answer provider; every property is
 * nullable and settable.
 */
namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

public class IssueParameters
{
    public string? Id { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public DateTime? DueDate { get; set; }
    public string? RequesterName { set; get; }
    public string? ProjectName { set; get; }
    public string? ParentIssueTitle { set; get; }
    public string? WorkgroupName { set; get; }
}
