/*
 * Maps the persistent notifications view onto the view_persistent_notifications table with
 * NotificationId as the primary key, so there is at most one row per notification.
 */
using TaskManager.ReadModel.PersistentNotifications.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class PersistentNotificationsViewConfiguration : IEntityTypeConfiguration<PersistentNotificationsView>
{
    public void Configure(EntityTypeBuilder<PersistentNotificationsView> builder)
    {
        builder.ToTable("view_persistent_notifications");
        builder.HasKey(x => x.NotificationId);
    }
}
