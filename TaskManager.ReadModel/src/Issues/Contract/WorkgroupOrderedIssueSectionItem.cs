/*
 * Immutable section entry holding issue data, its sort order and the attach time, which the
 * constructor marks as UTC without shifting it; null stays null.
 */
using System;

namespace TaskManager.ReadModel.Issues.Contract;

public class WorkgroupOrderedIssueSectionItem
{
    public WorkgroupOrderedIssueSectionItem(IssueData data, int sortOrder, DateTime? attachedToListAt)
    {
        Data = data;
        SortOrder = sortOrder;
        AttachedToSectionAt = attachedToListAt == null
            ? null
            : DateTime.SpecifyKind(attachedToListAt.Value, DateTimeKind.Utc);
    }

    public IssueData Data { get; }
    public int SortOrder { get; }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
    public DateTime? AttachedToSectionAt { get; }
}
