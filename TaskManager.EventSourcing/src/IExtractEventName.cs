/*
 * Tries to find an event name from a Type or its namespace and type name.
 */
using System;

namespace TaskManager.EventSourcing
{
    public interface IExtractEventName
    {
        bool TryGetName(Type type, out string name);

        bool TryGetName(string typeNamespace, string typeName, out string name);
    }
}
