/*
 * Maps the comment reactions view entity to view_comment_reactions, identified by its ViewId, for
 * EF Core model building; only the table and key are configured.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.IssueComments.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    internal class CommentReactionsViewConfiguration : IEntityTypeConfiguration<CommentReactionsView>
    {
        public void Configure(EntityTypeBuilder<CommentReactionsView> builder)
        {
            builder.ToTable("view_comment_reactions");
            builder.HasKey(x => x.ViewId);
        }
    }
}
