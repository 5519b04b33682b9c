/*
 * Maps the issue lifecycle monitor read model onto view_issues_lifecycle_monitor, keyed by
 * IssueId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssuesLifecycleMonitorViewConfiguration : IEntityTypeConfiguration<IssuesLifecycleMonitorView>
{
    public void Configure(EntityTypeBuilder<IssuesLifecycleMonitorView> builder)
    {
        builder.ToTable("view_issues_lifecycle_monitor");
        builder.HasKey(x => x.IssueId);
        // EnumToStringConverter stores the stage as its member name, matching IssueDetailsView, so
        // a renamed member no longer reads back from existing rows.
        builder.Property(x => x.LifecycleStage).HasConversion(new EnumToStringConverter<IssueLifecycleStage>());
    }
}
