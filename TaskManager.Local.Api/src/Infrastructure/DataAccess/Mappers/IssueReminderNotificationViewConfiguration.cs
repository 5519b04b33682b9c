/*
 * Maps the issue reminder notification read model onto view_issue_reminder_notifications with EF
 * Core, using Id as the primary key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueReminderNotificationViewConfiguration : IEntityTypeConfiguration<IssueReminderNotificationView>
{
    public void Configure(EntityTypeBuilder<IssueReminderNotificationView> builder)
    {
        builder.ToTable("view_issue_reminder_notifications");
        builder.HasKey(x => x.Id);
    }
}
