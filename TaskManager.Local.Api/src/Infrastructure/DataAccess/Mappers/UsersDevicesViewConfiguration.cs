/*
 * Maps user device rows onto the view_users_devices table.
 */
using TaskManager.ReadModel.Users.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class UsersDevicesViewConfiguration : IEntityTypeConfiguration<UserDevicesView>
{
    public void Configure(EntityTypeBuilder<UserDevicesView> builder)
    {
        builder.ToTable("view_users_devices");
        // The key combines user, device category and client type, so a user has one row for each
        // category and client type pair.
        builder.HasKey(x => new { x.UserId, x.DeviceCategory, x.ClientType });
    }
}
