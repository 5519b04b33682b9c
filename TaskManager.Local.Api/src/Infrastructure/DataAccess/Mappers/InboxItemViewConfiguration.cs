/*
 * Maps the inbox item read model onto the view_inbox_item table with EF Core, using ViewId as the
 * primary key and no other property settings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Inbox;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;
class InboxItemViewConfiguration : IEntityTypeConfiguration<InboxItemView>
{
    public void Configure(EntityTypeBuilder<InboxItemView> builder)
    {
        builder.ToTable("view_inbox_item");
        builder.HasKey(x => x.ViewId);
    }
}
