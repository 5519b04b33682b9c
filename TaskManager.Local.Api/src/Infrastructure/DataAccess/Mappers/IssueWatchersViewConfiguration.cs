/*
 * Maps the issue watchers view onto the view_issue_watchers table with ViewId as its primary key,
 * leaving all other columns to Entity Framework conventions.
 */
using TaskManager.ReadModel.Issues.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

internal class IssueWatchersViewConfiguration : IEntityTypeConfiguration<IssueWatchersView>
{
    public void Configure(EntityTypeBuilder<IssueWatchersView> builder)
    {
        builder.ToTable("view_issue_watchers");
        builder.HasKey(x => x.ViewId);
    }
}
