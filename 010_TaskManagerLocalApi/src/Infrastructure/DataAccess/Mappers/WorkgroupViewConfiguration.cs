using TaskManager.ReadModel.Workgroups.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupViewConfiguration : IEntityTypeConfiguration<WorkgroupView>
{
    public void Configure(EntityTypeBuilder<WorkgroupView> builder)
    {
        builder.ToTable("view_workgroups");
        // One row per workgroup.
        builder.HasKey(x => x.WorkgroupId);
        // The read context maps these for its queries; views are written without them.
        builder.Ignore(x => x.Collaborators);
        builder.Ignore(x => x.Sections);
    }
}
