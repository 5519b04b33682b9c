/*
 * Maps the issue comment attachment read model onto view_issues_comments_attachments with EF Core,
 * using Id as its primary key and no other property settings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueCommentsAttachmentViewConfiguration : IEntityTypeConfiguration<IssueCommentsAttachmentView>
{
    public void Configure(EntityTypeBuilder<IssueCommentsAttachmentView> builder)
    {
        builder.ToTable("view_issues_comments_attachments");
        builder.HasKey(x => x.Id);
    }
}
