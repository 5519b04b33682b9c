/*
 * Maps the issue list assignation read model onto view_issues_lists_assignations with EF Core;
 * IssueId is the key, so each issue has at most one row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueListsAssignationsViewConfiguration : IEntityTypeConfiguration<IssueListsAssignationsView>
{
    public void Configure(EntityTypeBuilder<IssueListsAssignationsView> builder)
    {
        builder.ToTable("view_issues_lists_assignations");
        builder.HasKey(x => x.IssueId);
    }
}
