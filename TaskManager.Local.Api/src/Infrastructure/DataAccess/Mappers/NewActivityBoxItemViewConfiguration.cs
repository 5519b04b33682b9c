/*
 * Maps the new activity box item view onto view_new_activity_box_item, keyed by NotificationId.
 */
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.Inbox;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

internal class NewActivityBoxItemViewConfiguration : IEntityTypeConfiguration<NewActivityBoxItemView>
{
    public void Configure(EntityTypeBuilder<NewActivityBoxItemView> builder)
    {
        builder.ToTable("view_new_activity_box_item");
        builder.HasKey(x => x.NotificationId);
        // Data is held in a single column as JSON through the StoreAsJson value-conversion
        // extension.
        builder.Property(p => p.Data)
            .StoreAsJson(true);
    }
}
