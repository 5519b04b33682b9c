/*
 * Maps the inbox item read model onto view_inbox_item_vnext, keyed by ViewId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.Inbox;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;
 
class InboxItemVNextViewConfiguration : IEntityTypeConfiguration<InboxItemVNextView>
{
    public void Configure(EntityTypeBuilder<InboxItemVNextView> builder)
    {
        builder.ToTable("view_inbox_item_vnext");
        builder.HasKey(x => x.ViewId);
        // Data is mapped through the StoreAsJson helper with storeType set to true, as the
        // assistant message view also does.
        builder.Property(x => x.Data).StoreAsJson(storeType: true);
    }
}
