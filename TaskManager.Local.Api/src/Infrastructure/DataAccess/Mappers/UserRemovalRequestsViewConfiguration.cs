/*
 * Maps the user removal requests view onto view_user_removal_requests with RequestId as the
 * primary key, so each removal request occupies a single row.
 */
using TaskManager.ReadModel.UserRemovals.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

internal class UserRemovalRequestsViewConfiguration : IEntityTypeConfiguration<UserRemovalRequestsView>
{
    public void Configure(EntityTypeBuilder<UserRemovalRequestsView> builder)
    {
        builder.ToTable("view_user_removal_requests");
        builder.HasKey(x => x.RequestId);
    }
}
