using System;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Models.Activities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.ReadModel.Issues.Contract;

/// <summary>
/// Position of one issue in a list, without the issue details.
/// </summary>
public class IssueSortOrderData
{
    public IssueSortOrderData(string issueId, int sortOrder, DateTime? attachedToListAt)
    {
        SortOrder = sortOrder;
        // SpecifyKind only relabels the value as UTC; a local time passed in keeps its clock value
        // and ends up wrong by the offset.
        AttachedToListAt = attachedToListAt == null
            ? null
            : DateTime.SpecifyKind(attachedToListAt.Value, DateTimeKind.Utc);

        IssueId = issueId;
    }

    public string IssueId { get; }
    public int SortOrder { get; }
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime? AttachedToListAt { get; }
}
