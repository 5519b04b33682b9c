/*
 * Maps the used alias view onto view_used_aliases and keys it by the Alias value itself, so a
 * given alias occupies at most one row.
 */
using TaskManager.ReadModel.Collaborators.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class UsedAliasViewConfiguration : IEntityTypeConfiguration<UsedAliasView>
{
    public void Configure(EntityTypeBuilder<UsedAliasView> builder)
    {
        builder.ToTable("view_used_aliases");
        builder.HasKey(x => x.Alias);
    }
}
