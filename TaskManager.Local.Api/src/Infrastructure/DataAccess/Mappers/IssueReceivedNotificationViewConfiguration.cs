/*
 * Maps the received issue notification read model onto view_issue_received_notifications with EF
 * Core, using Id as the primary key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueReceivedNotificationViewConfiguration : IEntityTypeConfiguration<IssueReceivedNotificationView>
{
    public void Configure(EntityTypeBuilder<IssueReceivedNotificationView> builder)
    {
        builder.ToTable("view_issue_received_notifications");
        builder.HasKey(x => x.Id);
    }
}
