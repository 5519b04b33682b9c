/*
 * Describes where a view change came from: whether it is external, and the originating DeviceId.
 */
using TaskManager.Common;

namespace TaskManager.Infrastructure.Views;

public interface IMaterializedViewChangeSource
{
    bool IsExternalChange { get; }
    DeviceId DeviceId { get; }
}
