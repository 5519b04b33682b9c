/*
 * Maps the workgroup view onto view_workgroups with WorkgroupId as the primary key, so there is at
 * most one row per workgroup.
 */
using TaskManager.ReadModel.Workgroups.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupViewConfiguration : IEntityTypeConfiguration<WorkgroupView>
{
    public void Configure(EntityTypeBuilder<WorkgroupView> builder)
    {
        builder.ToTable("view_workgroups");
        builder.HasKey(x => x.WorkgroupId);
    }
}
