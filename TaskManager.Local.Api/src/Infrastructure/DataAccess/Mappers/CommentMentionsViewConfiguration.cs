/*
 * Maps comment mention view rows to view_comment_mentions with ViewId as the key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.IssueComments.Models;
using TaskManager.ReadModel.IssueComments.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    internal class CommentMentionsViewConfiguration : IEntityTypeConfiguration<CommentMentionsView>
    {
        public void Configure(EntityTypeBuilder<CommentMentionsView> builder)
        {
            builder.ToTable("view_comment_mentions");

            builder.HasKey(x => x.ViewId);

            // The mentions collection is serialized into one JSON column, so it is read and
            // written whole rather than as related rows.
            builder.Property(x => x.Mentions)
                .StoreAsJson();
        }
    }
}
