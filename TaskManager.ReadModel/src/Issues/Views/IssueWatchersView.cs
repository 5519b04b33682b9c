/*
 * Records one watcher of an issue in a user-scoped read model. The watcher, not the owner, is
 * exposed as the related user, and Touch is the only member here that changes Version.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Issues.Views;

public class IssueWatchersView :  IUserScopedView
{
    #region IView 

    public IssueWatchersView()
    {

    }

    /// <summary>
    /// Unlike the other issue views, this key is set directly rather than derived from another
    /// property.
    /// </summary>
    public string ViewId { get; set; }
    public string OwnerUserId { get; set; }
    public string IssueId { get; set; }
    public string WatcherUserId { get; set; }
    /// <summary>
    /// The watcher; the read context's queries read it as the WatcherUserId column.
    /// </summary>
    public string UserId => WatcherUserId;
    public DateTime AddedDate { get; set; }
    public long Version { get; set; }
    public string RelatedIssueId => IssueId;
    public string RelatedUserId => WatcherUserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }

    #endregion

    #region Public methods
    public void Touch()
    {
        ++Version;
    }
    #endregion
}
