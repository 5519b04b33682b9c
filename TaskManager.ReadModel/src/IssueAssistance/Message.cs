/*
 * Models one conversation message whose Type serializes as its enum name and Time as an ISO 8601
 * string through Json.NET. Static factories build the three message kinds, and only a response
 * proposal fills Data, under the key options.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.ReadModel.IssueAssistance;

public class Message
{
    [Required]
    [JsonConverter(typeof(StringEnumConverter))]
    public MessageType Type { get; set; }

    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime Time { get; set; }
    public IReadOnlyDictionary<string, object> Data { get; set; }
    public string Text { get; set; }

    public static Message ResponseProposal(
        string text, ResponseOption[] options, DateTime time
    ) => new()
    {
        Type = MessageType.ResponseProposal,
        Text = text,
        Data = new Dictionary<string, object>
        {
            { "options", options }
        },
        Time = time
    };

    public static Message UserText(string text, DateTime time) => new()
    {
        Type = MessageType.UserText,
        Text = text,
        Time = time
    };

    public static Message Initial(DateTime time) => new()
    {
        Type = MessageType.Initial,
        Time = time
    };

    /// <summary>
    /// Changes this instance in place and returns it, so every holder of the message sees the new
    /// time.
    /// </summary>
    public Message WithTime(DateTime time)
    {
        Time = time;
        return this;
    }
}
