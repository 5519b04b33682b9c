/*
 * Maps the users settings view onto view_users_settings with UserId as the primary key, so each
 * user has at most one settings row.
 */
using TaskManager.ReadModel.Users.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class UsersSettingsViewConfiguration : IEntityTypeConfiguration<UsersSettingsView>
{
    public void Configure(EntityTypeBuilder<UsersSettingsView> builder)
    {
        builder.ToTable("view_users_settings");
        builder.HasKey(x => x.UserId);
    }
}
