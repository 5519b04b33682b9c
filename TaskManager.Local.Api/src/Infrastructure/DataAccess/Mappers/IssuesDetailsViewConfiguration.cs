/*
 * Maps the issue details read model onto view_issues_details, keyed by Id, with State and
 * LifecycleStage stored as enum names and reminders and checklist items stored through
 * StoreAsJson.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssuesDetailsViewConfiguration : IEntityTypeConfiguration<IssueDetailsView>
{
    public void Configure(EntityTypeBuilder<IssueDetailsView> builder)
    {
        builder.ToTable("view_issues_details");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.State).HasConversion<string>();
        // Reminders pass storeType: false explicitly, while ChecklistItems on the next line use
        // the default call.
        builder.Property(x => x.Reminders).StoreAsJson(storeType: false);
        builder.Property(x => x.ChecklistItems).StoreAsJson();
        builder.Property(x => x.Title).HasMaxLength(250);
        builder.Property(x => x.LifecycleStage).HasConversion(new EnumToStringConverter<IssueLifecycleStage>());
    }
}
