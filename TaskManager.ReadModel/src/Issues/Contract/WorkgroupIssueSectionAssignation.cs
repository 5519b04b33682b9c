/*
 * Immutable record of where an issue sits within a workgroup section: its ids, its sort order and
 * the UTC-marked time it was attached.
 */
using System;

namespace TaskManager.ReadModel.Issues.Contract;

public class WorkgroupIssueSectionAssignation
{
    /// <summary>
    /// The attachedToListAt argument becomes AttachedToSectionAt, relabelled as UTC with its clock
    /// value unchanged.
    /// </summary>
    public WorkgroupIssueSectionAssignation(string issueId, string workgroupId, string sectionId, int sortOrder, DateTime? attachedToListAt)
    {
        IssueId = issueId;
        WorkgroupId = workgroupId;
        SectionId = sectionId;
        SortOrder = sortOrder;
        AttachedToSectionAt = attachedToListAt == null
            ? null
            : DateTime.SpecifyKind(attachedToListAt.Value, DateTimeKind.Utc);
    }

    public string IssueId { get; }
    public string WorkgroupId { get; }
    public string SectionId { get; }
    public int SortOrder { get; }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
    public DateTime? AttachedToSectionAt { get; }
}
