/*
 * Payload for a reminder on an issue: the issue id and title, when the reminder is due and when it
 * was activated, whether it can be resolved, and an issue changes number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.ReadModel.Issues.Models;

public class IssueReminderNotification
{
    public string IssueId { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// Only RemindAt is forced to ISO 8601 text by IsoDateTimeConverter; ActivatedAt uses the
    /// serializer's default date handling.
    /// </summary>
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime RemindAt { get; set; }

    public DateTime ActivatedAt { get; set; }

    public bool CanBeResolved { get; set; }

    public int IssueChangesId { get; set; }
}
