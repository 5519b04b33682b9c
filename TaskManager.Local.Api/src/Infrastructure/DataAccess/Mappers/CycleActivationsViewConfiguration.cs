/*
 * Maps the cycle activations view entity to view_cycle_activations for EF Core, identifying each
 * row by its ViewId; no column settings beyond the key are given.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.CycleActivations;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers
{
    public class CycleActivationsViewConfiguration : IEntityTypeConfiguration<CycleActivationsView>
    {
        public void Configure(EntityTypeBuilder<CycleActivationsView> builder)
        {
            builder.ToTable("view_cycle_activations");

            builder.HasKey(x => x.ViewId);
        }
    }
}
