/*
 * Maps workgroup issue views onto the view_workgroup_issues table, keyed by ViewId, while every
 * other property is mapped by convention.
 */
using TaskManager.ReadModel.Workgroups.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupIssuesViewConfiguration : IEntityTypeConfiguration<WorkgroupIssueView>
{
    public void Configure(EntityTypeBuilder<WorkgroupIssueView> builder)
    {
        builder.ToTable("view_workgroup_issues");
        builder.HasKey(x => x.ViewId);
    }
}
