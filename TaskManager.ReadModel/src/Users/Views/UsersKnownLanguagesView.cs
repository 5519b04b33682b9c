/*
 * Records when a user last used a language.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Users.Views;

public class UsersKnownLanguagesView : IUserScopedView
{
    /// <summary>
    /// One id per user and language; user u1 with language en gives u1:en.
    /// </summary>
    public string ViewId => $"{UserId}:{Language}";
    public long Version { get; set; }
    public string OwnerUserId { get; set; }

    public string UserId { get; set; }
    public string Language { get; set; }
    public DateTime LastUsed { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId => UserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
