/*
 * Reads a Message from JSON with Newtonsoft. The object is loaded once and populated onto a new
 * Message. For ResponseProposal messages, Data is then replaced by a dictionary containing only
 * "options", deserialized as ResponseOption[]. Writing is disabled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance;

public class MessageConverter : JsonConverter<Message>
{
    public override void WriteJson(JsonWriter writer, Message value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override Message ReadJson(JsonReader reader, Type objectType, Message existingValue, bool hasExistingValue,
        JsonSerializer serializer)
    {
        var jsonObject = JObject.Load(reader);

        var message = new Message();
        // Populate fills every ordinary property, which means Type is already known when the check
        // below runs.
        serializer.Populate(jsonObject.CreateReader(), message);

        if (message.Type == MessageType.ResponseProposal)
        {
            var data = new Dictionary<string,object>
            {
                { "options", jsonObject["Data"]?["options"]?.ToObject<ResponseOption[]>() }
            };
            
            // Data is assigned by reflection with NonPublic included, so this works even when its
            // setter is not public.
            objectType.InvokeMember("Data",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.SetProperty, null,
                message, [data]);
        }

        return message;
    }

    public override bool CanWrite => false;
}
