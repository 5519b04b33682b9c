/*
 * Names one stream and a span of its event versions, from FromVersion to ToVersion.
 */
using TaskManager.Common;

namespace TaskManager.Infrastructure.Remoting;

public struct RequestedStreamEventsVersionRange
{
    public IIdentityEntity StreamId { get; set; }
    public int FromVersion { get; set; }
    public int ToVersion { get; set; }
}
