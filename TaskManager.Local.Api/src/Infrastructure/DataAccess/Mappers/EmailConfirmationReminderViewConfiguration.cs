/*
 * Maps the email confirmation reminder read model onto
 * view_user_email_confirmation_reminder_dismissed with EF Core.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class EmailConfirmationReminderViewConfiguration : IEntityTypeConfiguration<EmailConfirmationReminderView>
{
    public void Configure(EntityTypeBuilder<EmailConfirmationReminderView> builder)
    {
        builder.ToTable("view_user_email_confirmation_reminder_dismissed");
        // OwnerUserId is the key, so the table holds at most one row per owner user.
        builder.HasKey(x => x.OwnerUserId);
    }
}
