/*
 * JSON body for a posted message. Type is read from its enum name, and Text is optional here but
 * required by the controller for user text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance.Model;

public class UserMessageRequest
{
    [Required]
    [JsonConverter(typeof(StringEnumConverter))]
    public MessageType Type { get; set; }

    public string? Text { get; set; }
}
