/*
 * Holds one collaborator entry of an owner: the user's display and contact data, plus flags that
 * queries filter on, such as removed, converted and virtual. UserId doubles as ViewId and
 * RelatedUserId. The other Related ids are getter-only and stay null.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Collaborators.Views;

public class CollaboratorViewItem : IUserScopedView
{
    public string OwnerUserId { get; set; }
    public string CollaboratorId { get; set; }
    public string UserId { get; set; }
    public string DisplayName { get; set; }
    public string OriginalDisplayName { get; set; }
    public string ShortName { get; set; }
    public string AvatarPath { get; set; }
    public string EmailAddress { get; set; }
    public bool IsVirtualUser { get; set; }

    public string ViewId => UserId;

    public long Version { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId => UserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }

    public string AvatarVariant { get; set; }

    /// <summary>
    /// Indicates whether the collaborator is converted into a Team Member. 
    /// </summary>
    public bool IsConverted { get; set; }
    public bool WasInvited { get; set; }
    public DateTime? InvitationProposalSnoozedAt { get; set; }
    public bool IsVerified { get; set; }
    public List<string> AdditionalEmails { get; set; }

    public bool IsRemoved { get; set; }
    public bool IsDeleted { get; set; }
    public string EditorUserId { get; set; }

    public CollaboratorViewItem()
    {
        // The list starts empty rather than null, so readers can enumerate it without a null
        // check.
        AdditionalEmails = new List<string>();
    }
}
