/*
 * Maps workgroup sections views onto the view_workgroup_sections table with ViewId as the primary
 * key, while other properties are mapped by convention.
 */
using TaskManager.ReadModel.Workgroups.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupSectionsViewConfiguration : IEntityTypeConfiguration<WorkgroupSectionsView>
{
    public void Configure(EntityTypeBuilder<WorkgroupSectionsView> builder)
    {
        builder.ToTable("view_workgroup_sections");
        builder.HasKey(x => x.ViewId);
    }
}
