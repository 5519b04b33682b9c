/*
 * Maps the context details view to view_context_details, keyed by ContextId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Contexts.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    public class ContextDetailsViewConfiguration : IEntityTypeConfiguration<ContextDetailsView>
    {
        public void Configure(EntityTypeBuilder<ContextDetailsView> builder)
        {
            builder.ToTable("view_context_details");

            builder.HasKey(x => x.ContextId);

            // Caps the context name at 50 characters in the model metadata and in any schema EF
            // generates from it.
            builder.Property(x => x.Name)
                .HasMaxLength(50);
        }
    }
}
