/*
 * Maps the queued-command entity to the commands_queue table in Entity Framework Core, and
 * converts its group and source-device value objects to and from stored strings.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers.Commands;

public class CommandsQueueConfiguration : IEntityTypeConfiguration<CommandsQueueEntity>
{
    public void Configure(EntityTypeBuilder<CommandsQueueEntity> builder)
    {
        builder.ToTable("commands_queue");
        // Composite key: an Id is unique only together with its UserId, so key lookups need both
        // values.
        builder.HasKey(x => new { x.UserId, x.Id });
        builder.Property(x => x.Id).ValueGeneratedOnAdd();
        builder.Property(x => x.GroupId).HasConversion(
            v => v.Value!,
            s => CommandGroupId.Parse(s));
        // An empty stored string reads back as DeviceId.Unknown instead of being wrapped in a new
        // DeviceId.
        builder.Property(x => x.SourceDeviceId).HasConversion(
            id => id.Value,
            s => string.IsNullOrEmpty(s) ? DeviceId.Unknown : new DeviceId(s));
    }
}
