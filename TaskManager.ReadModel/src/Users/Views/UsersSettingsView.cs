/*
 * Holds one user's settings row, keyed by user id: two time zone fields and an optional AI issue
 * emoji flag, which UserSettingsQuery treats as off when null.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Users.Views;

public class UsersSettingsView : IUserScopedView
{
    public string UserId { get; set; }
    public string TimeZone { get; set; }

    public string ViewId => UserId;
    public long Version { get; set; }
    public string OwnerUserId { get; set; }
    public string TimeZoneWindows { get; set; }

    public bool? AiIssueEmojiFeature { get; set; }

    public string RelatedIssueId { get; }
    public string RelatedUserId => UserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
