/*
 * Maps the issues of each workgroup context onto view_workgroup_context_issues.
 */
using TaskManager.ReadModel.WorkgroupContexts.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupContextIssuesViewConfiguration : IEntityTypeConfiguration<WorkgroupContextIssuesView>
{
    public void Configure(EntityTypeBuilder<WorkgroupContextIssuesView> builder)
    {
        builder.ToTable("view_workgroup_context_issues");

        // The composite key lets one issue belong to several workgroup contexts, but only once in
        // each context.
        builder.HasKey(x => new { x.IssueId, x.WorkgroupContextId });
    }
}
