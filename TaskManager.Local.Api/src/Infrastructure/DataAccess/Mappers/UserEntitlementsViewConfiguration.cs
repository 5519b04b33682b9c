/*
 * Maps the user entitlements view onto view_user_entitlements, keyed by ViewId.
 */
using TaskManager.ReadModel.UserEntitlements.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class UserEntitlementsViewConfiguration : IEntityTypeConfiguration<UserEntitlementsView>
{
    public void Configure(EntityTypeBuilder<UserEntitlementsView> builder)
    {
        builder.ToTable("view_user_entitlements");

        builder.HasKey(x => x.ViewId);

        // ViewId and OwnerUserId are only declared here, so their column mapping comes from
        // conventions.
        builder.Property(x => x.ViewId);
        builder.Property(x => x.OwnerUserId);
        // Name and ProductId are capped at 100 characters in the model and in any schema generated
        // from it.
        builder.Property(x => x.Name).HasMaxLength(100);
        builder.Property(x => x.ProductId).HasMaxLength(100);
    }
}
