/*
 * Abstract base for every issue activity, holding id, acting collaborator and timestamp shared by
 * all subclasses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public abstract class IssueActivity
{
    public string? Id { get; set; }

    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? Collaborator { get; set; }

    /// <summary>
    /// Serialized as an ISO 8601 date string.
    /// </summary>
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime Time { get; set; }

    /// <summary>
    /// Runtime subclass name, e.g. "TitleChangedActivity"; it has no setter, so it is computed
    /// rather than stored.
    /// </summary>
    public string ActivityType => GetType().Name;
}
