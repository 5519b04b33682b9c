/*
 * Maps the attachment upload queue read model onto the attachments_upload_queue table, keyed by
 * AttachmentId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueAttachmentsUploadQueueViewConfiguration : IEntityTypeConfiguration<IssueAttachmentsUploadQueueView>
{
    public void Configure(EntityTypeBuilder<IssueAttachmentsUploadQueueView> builder)
    {
        builder.ToTable("attachments_upload_queue");
        builder.HasKey(x => x.AttachmentId);
        // OwnerUserId is read from and written to the UploaderId column.
        builder.Property(x => x.OwnerUserId).HasColumnName(@"UploaderId");
        // Version is not mapped, so it is neither loaded nor saved.
        builder.Ignore(x => x.Version);
        builder.Property(x => x.Name).HasMaxLength(2000);
    }
}
