/*
 * Maps the workgroup popularity rank view onto view_workgroups_popularity_rank with WorkgroupId as
 * the primary key, giving at most one rank row per workgroup.
 */
using TaskManager.ReadModel.Workgroups.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupPopularityRankViewConfiguration : IEntityTypeConfiguration<WorkgroupPopularityRankView>
{
    public void Configure(EntityTypeBuilder<WorkgroupPopularityRankView> builder)
    {
        builder.ToTable("view_workgroups_popularity_rank");
        builder.HasKey(x => x.WorkgroupId);
    }
}
