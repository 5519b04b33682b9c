/*
 * Maps workgroup context details onto view_workgroup_context_details, keyed by WorkgroupContextId.
 */
using TaskManager.ReadModel.WorkgroupContexts.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupContextDetailsViewConfiguration
    : IEntityTypeConfiguration<WorkgroupContextDetailsView>
{
    public void Configure(EntityTypeBuilder<WorkgroupContextDetailsView> builder)
    {
        builder.ToTable("view_workgroup_context_details");

        builder.HasKey(x => x.WorkgroupContextId);

        // Name has a 50-character maximum length in the model and in the schema generated from it,
        // so changing this changes the column definition.
        builder.Property(x => x.Name).HasMaxLength(50);
    }
}
