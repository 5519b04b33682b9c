/*
 * Maps the cycle details read model onto view_cycle_details, keyed by Id, with enum names as text
 * and reminders as JSON.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.Cycles;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class CycleDetailsViewConfiguration : IEntityTypeConfiguration<CycleDetailsView>
{
    public void Configure(EntityTypeBuilder<CycleDetailsView> builder)
    {
        builder.ToTable("view_cycle_details");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.CycleType).HasConversion<string>();
        // [Monday, Friday] is stored as "Monday,Friday"; a null or empty list writes NULL, and
        // NULL or empty text reads back as an empty list.
        builder.Property(x => x.DaysOfWeek).HasConversion(
            s => s == null || s.Any() == false ? null : string.Join(",", s.Select(dayOfWeek => dayOfWeek.ToString())),
            s => string.IsNullOrEmpty(s) ? new() : s.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<DayOfWeek>).ToList());
        builder.Property(x => x.Reminders).StoreAsJson();
    }
}
