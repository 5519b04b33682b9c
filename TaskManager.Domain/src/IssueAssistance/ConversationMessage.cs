/*
 * A chat message in an issue assistant conversation, built through two factories: plain user text,
 * or an assistant reply offering response options. Role and Type are written by Newtonsoft.Json as
 * enum names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.Domain.IssueAssistance;

public class ConversationMessage
{
    [JsonConverter(typeof(StringEnumConverter))]
    public ConversationRole Role { get; protected set; }

    public DateTime Time { get; protected set; }

    public string Text { get; protected set; }

    /// <summary>
    /// Null for user text; a proposal stores its options array under the "options" key.
    /// </summary>
    public Dictionary<string, object> Data { get; protected set; } = null;

    [JsonConverter(typeof(StringEnumConverter))]
    public MessageType Type { get; protected set; }

    protected ConversationMessage() { }

    public static ConversationMessage UserText(string text, DateTime time) =>
        new()
        {
            Role = ConversationRole.User,
            Type = MessageType.UserText,
            Text = text,
            Time = time
        };

    public static ConversationMessage ResponseProposal(string text, ResponseOption[] options, DateTime time) =>
        new()
        {
            Type = MessageType.ResponseProposal,
            Role = ConversationRole.Assistant,
            Text = text,
            Data = new Dictionary<string, object>()
            {
                { "options", options }
            },
            Time = time
        };
}
