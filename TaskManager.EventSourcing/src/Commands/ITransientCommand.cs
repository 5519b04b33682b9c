/*
 * Lets a command report whether it is removed during reversal, kept out of JSON.
 */
using Newtonsoft.Json;

namespace TaskManager.EventSourcing.Commands
{
    public interface ITransientCommand
    {
        [JsonIgnore]
        bool RemoveDuringReversal { get; }
    }
}
