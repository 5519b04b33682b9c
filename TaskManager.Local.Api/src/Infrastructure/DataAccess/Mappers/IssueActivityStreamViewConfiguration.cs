/*
 * Maps the issue activity stream read model onto view_issues_activity_streams, keyed by ViewId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueActivityStreamViewConfiguration : IEntityTypeConfiguration<IssueActivityStreamView>
{
    public void Configure(EntityTypeBuilder<IssueActivityStreamView> builder)
    {
        builder.ToTable("view_issues_activity_streams");
        builder.HasKey(x => x.ViewId);
        // Items goes through the StoreAsJson helper with its default arguments rather than the
        // storeType: true form used for inbox data.
        builder.Property(x => x.Items).StoreAsJson();
    }
}
