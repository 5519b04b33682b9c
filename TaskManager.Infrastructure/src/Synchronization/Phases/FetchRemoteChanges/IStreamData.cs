/*
 * One stream's fetch data: its key, CLR type, considered local version, remote version and events.
 */
using System;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

public interface IStreamData
{
    IIdentityEntity StreamKey { get; }

    Type StreamType { get; }

    int ConsideredLocalVersion { get; }

    int RemoteVersion { get; }

    StreamEvents EventsData { get; }
}
