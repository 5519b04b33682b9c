/*
 * Maps the users aliases view onto the view_users_aliases table and uses ViewId as its
 * single-column primary key in Entity Framework Core.
 */
using TaskManager.ReadModel.Users.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class UsersAliasesViewConfiguration : IEntityTypeConfiguration<UsersAliasesView>
{
    public void Configure(EntityTypeBuilder<UsersAliasesView> builder)
    {
        builder.ToTable("view_users_aliases");
        builder.HasKey(x => x.ViewId);
    }
}
