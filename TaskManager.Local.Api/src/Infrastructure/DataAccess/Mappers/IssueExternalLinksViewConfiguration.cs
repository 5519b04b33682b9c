/*
 * Maps the issue external link read model onto view_issue_external_links, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueExternalLinksViewConfiguration : IEntityTypeConfiguration<IssueExternalLinksView>
{
    public void Configure(EntityTypeBuilder<IssueExternalLinksView> builder)
    {
        builder.ToTable("view_issue_external_links");
        builder.HasKey(x => x.Id);
        // Every column except ExternalId is marked required, so those are non-nullable; ExternalId
        // is listed without IsRequired and keeps the nullability its CLR type gives it.
        builder.Property(x => x.Id).IsRequired();
        builder.Property(x => x.IssueId).IsRequired();
        builder.Property(x => x.Type).IsRequired();
        builder.Property(x => x.Url).IsRequired();
        builder.Property(x => x.ExternalId);
        builder.Property(x => x.CreatedByUserId).IsRequired();
        builder.Property(x => x.CreatedAt).IsRequired();
    }
}
