/*
 * Holds the Newtonsoft settings for calls to the assistant service. Type names are never written
 * or read, deserialization replaces preset values instead of reusing them, and MessageConverter is
 * registered.
 */
using Newtonsoft.Json;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

public class AiAssistantJsonSerializerSettings :
    JsonSerializerSettings
{
    public AiAssistantJsonSerializerSettings()
    {
        TypeNameHandling = TypeNameHandling.None;
        ObjectCreationHandling = ObjectCreationHandling.Replace;

        Converters.Add(new MessageConverter());
    }
}
