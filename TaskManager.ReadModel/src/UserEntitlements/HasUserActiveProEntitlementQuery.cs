/*
 * Tells whether a user holds any entitlement that is still active at the current time.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.UserEntitlements.Views;

namespace TaskManager.ReadModel.UserEntitlements;

public class HasUserActiveProEntitlementQuery : IAsyncQuery<bool>
{
    readonly string _userId;

    public HasUserActiveProEntitlementQuery(string userId) => _userId = userId;

    /// <summary>
    /// An entitlement counts if it never expires, expires after now, or has a grace period that
    /// ends after now. For example, one that expired an hour ago with grace ending tomorrow still
    /// yields true.
    /// </summary>
    public async Task<bool> ExecuteAsync(IMaterializedViewsReadContext context)
        => await context.View<UserEntitlementsView>().AnyAsync(x => x.OwnerUserId == _userId &&
                                                                    (x.Expires.HasValue == false || x.Expires.Value > ApplicationTime.UtcNow ||
                                                                     (x.GracePeriodExpires.HasValue && x.GracePeriodExpires.Value > ApplicationTime.UtcNow)));
}
