/*
 * Configures the collaborator list view entity on view_collaborators, keyed by CollaboratorId,
 * with its extra emails serialized to JSON and its display name capped at 250 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    public class CollaboratorsViewConfiguration : IEntityTypeConfiguration<CollaboratorViewItem>
    {
        public void Configure(EntityTypeBuilder<CollaboratorViewItem> builder)
        {
            builder.ToTable("view_collaborators");

            builder.HasKey(x => x.CollaboratorId);

            // StoreAsJson keeps the whole email collection in a single column.
            builder.Property(x => x.AdditionalEmails)
                .StoreAsJson();

            builder.Property(x => x.DisplayName)
                .HasMaxLength(250);
        }
    }
}
