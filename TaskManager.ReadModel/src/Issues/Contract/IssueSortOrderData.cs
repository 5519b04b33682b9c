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

    /// <summary>
    /// For the read model's own queries, which set the values in an object initializer.
    /// </summary>
    internal IssueSortOrderData()
    {
    }

    public string IssueId { get; internal init; }
    public int SortOrder { get; internal init; }
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime? AttachedToListAt { get; private init; }

    /// <summary>
    /// Sets AttachedToListAt as the constructor does.
    /// </summary>
    internal DateTime? AttachedAt
    {
        init => AttachedToListAt = value == null ? null : DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
    }
}
