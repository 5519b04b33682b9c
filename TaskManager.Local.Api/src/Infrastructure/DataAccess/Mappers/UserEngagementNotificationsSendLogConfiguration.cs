/*
 * Maps the engagement notification send log onto the user_engagement_notifications_send_log table.
 */
using TaskManager.ReadModel.UserEngagement.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class
    UserEngagementNotificationsSendLogConfiguration : IEntityTypeConfiguration<UserEngagementNotificationsSendLog>
{
    public void Configure(EntityTypeBuilder<UserEngagementNotificationsSendLog> builder)
    {
        builder.ToTable("user_engagement_notifications_send_log");
        builder.HasKey(x => x.Id);
        // Id is generated when an entry is added, so callers insert log entries without assigning
        // it.
        builder.Property(x => x.Id).ValueGeneratedOnAdd();
    }
}
