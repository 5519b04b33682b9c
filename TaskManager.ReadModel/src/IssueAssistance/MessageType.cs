/*
 * Message kinds. EnumMember gives each one the text name that serializers use, such as user-text.
 */
using System.Runtime.Serialization;

namespace TaskManager.ReadModel.IssueAssistance;

public enum MessageType
{
    [EnumMember(Value = "init")]
    Initial,
    [EnumMember(Value = "user-text")]
    UserText,
    [EnumMember(Value = "response-proposal")]
    ResponseProposal,
}
