/*
 * Records that a user uses one client type within one device category.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Users.Views;

public class UserDevicesView : IUserScopedView
{
    public string DeviceCategory { get; set; }
    public string ClientType { get; set; }

    /// <summary>
    /// Joins user, category and client type with semicolons, so each combination has one id, for
    /// example u1;phone;ios.
    /// </summary>
    public string ViewId => string.Join(";", [UserId, DeviceCategory, ClientType]);
    public long Version { get; set; }
    public string OwnerUserId { get; set; }

    public string UserId { get; set; }

    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
