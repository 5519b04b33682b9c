/*
 * Declares a lookup from a CLR Type to the Newtonsoft.Json JsonConverter to use for it.
 */
using System;
using Newtonsoft.Json;

namespace TaskManager.Infrastructure.Events;

public interface IJsonConvertersRegistry
{
    JsonConverter ResolveContractConverter(Type objectType);
}
