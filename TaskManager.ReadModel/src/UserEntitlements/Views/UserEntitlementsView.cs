/*
 * Stores one entitlement of a user: its name, product, expiry, grace period end and when an
 * unsubscribe was detected. HasUserActiveProEntitlementQuery reads a null Expires as never
 * expiring.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.UserEntitlements.Views;

public class UserEntitlementsView : IUserScopedView
{
    public string ViewId { get; set; }
    public long Version { get; set; }
    public string OwnerUserId { get; set; }

    public string Name { get; set; }
    public DateTime? Expires { get; set; }
    public DateTime? GracePeriodExpires { get; set; }
    public string ProductId { get; set; }
    public DateTime? UnsubscribeDetectedAt { get; set; }

    public string RelatedIssueId { get; }

    public string RelatedUserId { get; }

    public string RelatedProjectId { get; }

    public string RelatedWorkgroupId { get; }

    public string RelatedListName { get; }

    public string RelatedInboxItemId { get; }
}
