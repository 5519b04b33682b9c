/*
 * Maps the issue attachment read model onto view_issues_attachments, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueAttachmentsViewConfiguration : IEntityTypeConfiguration<IssueAttachmentView>
{
    public void Configure(EntityTypeBuilder<IssueAttachmentView> builder)
    {
        builder.ToTable("view_issues_attachments");
        builder.HasKey(x => x.Id);
        // Name is capped at 2000 characters, matching the upload queue mapping.
        builder.Property(x => x.Name).HasMaxLength(2000);
    }
}
