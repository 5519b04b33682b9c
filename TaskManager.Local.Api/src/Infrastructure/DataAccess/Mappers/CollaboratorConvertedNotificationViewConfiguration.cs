/*
 * Tells EF Core that the collaborator-converted notification view entity is read from
 * view_collaborator_converted_notifications, with Id as its key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    public class CollaboratorConvertedNotificationViewConfiguration : IEntityTypeConfiguration<CollaboratorConvertedNotificationView>
    {
        public void Configure(EntityTypeBuilder<CollaboratorConvertedNotificationView> builder)
        {
            builder.ToTable("view_collaborator_converted_notifications");
            // Rows sharing an Id would be tracked as one entity.
            builder.HasKey(x => x.Id);
        }
    }
}
