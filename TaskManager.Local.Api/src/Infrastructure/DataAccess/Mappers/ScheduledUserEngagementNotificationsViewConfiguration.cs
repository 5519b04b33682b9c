/*
 * Maps scheduled user engagement notifications onto view_scheduled_user_engagement_notifications.
 */
using TaskManager.ReadModel.UserEngagement.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class ScheduledUserEngagementNotificationsViewConfiguration
    : IEntityTypeConfiguration<ScheduledUserEngagementNotificationsView>
{
    public void Configure(EntityTypeBuilder<ScheduledUserEngagementNotificationsView> builder)
    {
        builder.ToTable("view_scheduled_user_engagement_notifications");

        // A row is unique by owner, notification date and channel, so an owner has at most one
        // entry per channel for each NotificationDate value.
        builder.HasKey(x => new { x.OwnerUserId, x.NotificationDate, x.Channel });
    }
}
