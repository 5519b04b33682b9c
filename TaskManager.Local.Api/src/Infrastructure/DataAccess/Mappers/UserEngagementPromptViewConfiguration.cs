/*
 * Maps the user engagement prompt view onto view_user_engagement_prompt with OwnerUserId as the
 * primary key, allowing at most one prompt row per owner.
 */
using TaskManager.ReadModel.UserEngagement.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class UserEngagementPromptViewConfiguration
    : IEntityTypeConfiguration<UserEngagementPromptView>
{
    public void Configure(EntityTypeBuilder<UserEngagementPromptView> builder)
    {
        builder.ToTable("view_user_engagement_prompt");
        builder.HasKey(x => x.OwnerUserId);
    }
}
