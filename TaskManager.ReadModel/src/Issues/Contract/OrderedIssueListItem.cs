/*
 * Immutable list entry that pairs issue data with its sort position and two timestamps, both
 * marked UTC on construction.
 */
using System;

namespace TaskManager.ReadModel.Issues.Contract;

public class OrderedIssueListItem
{
    /// <summary>
    /// receivedAt is optional; both dates keep their clock value and only gain Kind Utc, so a null
    /// input stays null.
    /// </summary>
    public OrderedIssueListItem(IssueData data, int sortOrder, DateTime? attachedToListAt, DateTime? receivedAt = null)
    {
        Data = data;
        SortOrder = sortOrder;
        AttachedToListAt = attachedToListAt == null
            ? null
            : DateTime.SpecifyKind(attachedToListAt.Value, DateTimeKind.Utc);
        ReceivedAt = receivedAt == null
            ? null
            : DateTime.SpecifyKind(receivedAt.Value, DateTimeKind.Utc);
    }

    public IssueData Data { get; }
    public int SortOrder { get;}
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
    public DateTime? AttachedToListAt { get; }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
    public DateTime? ReceivedAt { get; }
}
