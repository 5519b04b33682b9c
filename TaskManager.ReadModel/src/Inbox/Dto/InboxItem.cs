/*
 * Inbox entry sent to clients, with category, subcategory, creation time and a free-form payload.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.ReadModel.Inbox.Dto;

public class InboxItem
{
    public string Id { get; set; }

    public string Category { get; set; }

    public string Subcategory { get; set; }

    /// <summary>
    /// Serialized as an ISO 8601 string.
    /// </summary>
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// The inbox mapper fills this with a string-keyed dictionary.
    /// </summary>
    public object Data { get; set; }
}
