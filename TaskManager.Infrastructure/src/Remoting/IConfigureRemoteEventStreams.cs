/*
 * Remote event streams settings: a base Uri and an API version string.
 */
using System;

namespace TaskManager.Infrastructure.Remoting;

public interface IConfigureRemoteEventStreams
{
    Uri BaseAddress { get; }

    string ApiVersion { get; }
}
