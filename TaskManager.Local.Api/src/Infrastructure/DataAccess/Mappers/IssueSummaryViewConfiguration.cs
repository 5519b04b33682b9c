/*
 * Maps the issue summary view onto view_issues_summaries, keyed by SummaryId.
 */
using TaskManager.ReadModel.IssueSummaries;
using TaskManager.ReadModel.IssueSummaries.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueSummaryViewConfiguration : IEntityTypeConfiguration<IssueSummaryView>
{
    public void Configure(EntityTypeBuilder<IssueSummaryView> builder)
    {
        builder.ToTable("view_issues_summaries");
        builder.HasKey(x => x.SummaryId);

        // EnumToStringConverter stores Status as the enum member's name, not its number, so
        // renaming a member changes what is written and how existing rows read back.
        builder.Property(x => x.Status)
            .HasConversion(new EnumToStringConverter<IssueSummaryStatus>());
    }
}
