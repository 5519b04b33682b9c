/*
 * Roles in an assistant conversation. EnumMember sets each lowercase serialized name, and
 * numbering starts at 1, so a default zero value names no role.
 */
using System.Runtime.Serialization;

namespace TaskManager.Domain.IssueAssistance;

public enum ConversationRole
{
    [EnumMember(Value = "system")]
    System = 1,
    [EnumMember(Value = "assistant")]
    Assistant = 2,
    [EnumMember(Value = "user")]
    User = 3,
    [EnumMember(Value = "function")]
    Function = 4
}
