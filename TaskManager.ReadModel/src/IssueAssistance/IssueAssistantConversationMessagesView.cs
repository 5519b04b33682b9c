/*
 * One message of an assistant conversation, stored per owner user, with ConversationId grouping
 * rows and MessageId numbering each within it. The related-link properties have no setter and stay
 * null.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.IssueAssistance;

public class IssueAssistantConversationMessagesView : IUserScopedView
{
    public string ViewId { get; set; }
    public string OwnerUserId { get; set; }
    public string ConversationId { get; set; }
    public int MessageId { get; set; }
    public Message Message { get; set; }
    public long Version { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
