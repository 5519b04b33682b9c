/*
 * Holds one issue's placement in a workgroup section, with attach time and list name; every member
 * is nullable.
 */
namespace TaskManager.ReadModel.Issues.Queryable;

internal class WorkgroupIssueSectionAssignationData
{
    public string? IssueId { get; set; }
    public string? WorkgroupId { get; set; }
    public string? SectionId { get; set; }
    public DateTime? AttachedAt { get; set; }
    public string? IssuesListName { get; set; }
}
