/*
 * Maps the collaborator popularity rank view entity to view_collaborators_popularity_rank for EF
 * Core.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    public class CollaboratorPopularityRankViewConfiguration : IEntityTypeConfiguration<CollaboratorPopularityRankView>
    {
        public void Configure(EntityTypeBuilder<CollaboratorPopularityRankView> builder)
        {
            builder.ToTable("view_collaborators_popularity_rank");

            // Keyed by UserId, so the model holds at most one rank row per user.
            builder.HasKey(x => x.UserId);
        }
    }
}
