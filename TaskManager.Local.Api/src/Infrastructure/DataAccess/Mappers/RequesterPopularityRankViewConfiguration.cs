/*
 * Maps the requester popularity rank view onto view_requesters_popularity_rank with UserId as the
 * primary key, so each user has at most one rank row.
 */
using TaskManager.ReadModel.Collaborators.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class RequesterPopularityRankViewConfiguration : IEntityTypeConfiguration<RequesterPopularityRankView>
{
    public void Configure(EntityTypeBuilder<RequesterPopularityRankView> builder)
    {
        builder.ToTable("view_requesters_popularity_rank");
        builder.HasKey(x => x.UserId);
    }
}
