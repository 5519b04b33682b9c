/*
 * Maps workgroup pin views onto view_workgroup_pins with WorkgroupId as the primary key, so each
 * workgroup has at most one pin row.
 */
using TaskManager.ReadModel.WorkgroupsOrders.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupPinViewConfiguration : IEntityTypeConfiguration<WorkgroupPinView>
{
    public void Configure(EntityTypeBuilder<WorkgroupPinView> builder)
    {
        builder.ToTable("view_workgroup_pins");
        builder.HasKey(x => x.WorkgroupId);
    }
}
