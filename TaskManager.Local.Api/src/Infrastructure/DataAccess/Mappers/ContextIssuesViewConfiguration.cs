/*
 * Maps issue-to-context membership rows from view_context_issues.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    public class ContextIssuesViewConfiguration : IEntityTypeConfiguration<ContextIssuesView>
    {
        public void Configure(EntityTypeBuilder<ContextIssuesView> builder)
        {
            builder.ToTable("view_context_issues");
            // Composite key: an issue may appear in several contexts, but each issue and context
            // pair is one row.
            builder.HasKey(x => new { x.IssueId, x.ContextId });
        }
    }
}
