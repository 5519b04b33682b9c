/*
 * Produces package names: a fresh 32-character hyphenless GUID, or the given session id when it is
 * not null.
 */
using System;

namespace TaskManager.LogsCollector
{
    public sealed class GuidLogShipmentPackageUniqueNameGenerator : IGenerateLogShipmentPackageUniqueName
    {
        public string Generate()
        {
            return Generate(Guid.NewGuid().ToString("n"));
        }

        public string Generate(string sessionId)
        {
            return sessionId ?? Guid.NewGuid().ToString("n");
        }
    }
}
