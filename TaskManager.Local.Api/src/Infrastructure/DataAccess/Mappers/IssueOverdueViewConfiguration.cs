/*
 * Maps the overdue issue read model onto view_issues_overdue, keyed by IssueId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueOverdueViewConfiguration : IEntityTypeConfiguration<IssueOverdueView>
{
    public void Configure(EntityTypeBuilder<IssueOverdueView> builder)
    {
        builder.ToTable("view_issues_overdue");
        builder.HasKey(x => x.IssueId);
        // IssueState is stored as its enum member name instead of its number.
        builder.Property(x => x.IssueState).HasConversion<string>();
    }
}
