/*
 * Kinds of assistant message, serialized under the hyphenated names that EnumMember gives.
 */
using System.Runtime.Serialization;

namespace TaskManager.Domain.IssueAssistance;

public enum MessageType
{
    [EnumMember(Value = "user-text")]
    UserText,
    [EnumMember(Value = "response-proposal")]
    ResponseProposal,
}
