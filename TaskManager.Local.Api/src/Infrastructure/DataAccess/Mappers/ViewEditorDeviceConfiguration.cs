/*
 * Maps changed view-editor device records onto the stateChanges_ChangedViewEditorDevices table.
 */
using TaskManager.Infrastructure.Synchronization.StateChanges.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class ViewEditorDeviceConfiguration : IEntityTypeConfiguration<ViewEditorDevice>
{
    public void Configure(EntityTypeBuilder<ViewEditorDevice> builder)
    {
        builder.ToTable("stateChanges_ChangedViewEditorDevices");

        builder.HasKey(x => x.RowId);
        // RowId is generated when a row is added, so callers insert records without assigning it,
        // and it alone identifies each row.
        builder.Property(x => x.RowId).ValueGeneratedOnAdd();
    }
}
