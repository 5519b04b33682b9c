/*
 * Reads ConversationMessage JSON into the concrete message type requested; it does not write. The
 * JSON object is first loaded whole into a JObject so it can be read twice. The first read
 * populates the message's properties. The second rebuilds the Data of response proposals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaskManager.Domain.IssueAssistance;

namespace TaskManager.Infrastructure.Serialization.Converters;

public class ConversationMessageConverter : JsonConverter<ConversationMessage>
{
    public override void WriteJson(JsonWriter writer, ConversationMessage value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override ConversationMessage ReadJson(JsonReader reader, Type objectType,
        ConversationMessage existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        var jsonObject = JObject.Load(reader);
        // The instance is made through a parameterless non-public instance constructor found by
        // reflection on objectType, so each message type read here needs one.
        var conversationMessage =
            (ConversationMessage)objectType.GetConstructor(
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.CreateInstance, null, Type.EmptyTypes, null)?
                .Invoke(null);

        // Populate fills the properties from a fresh reader over the buffered object, including
        // Type, which the branch below tests.
        serializer.Populate(jsonObject.CreateReader(), conversationMessage);

        // Response proposal data is rebuilt by hand so that "options" comes back as typed ResponseOption[]
        // rather than raw JSON. A missing array stores null under the key.
        if (conversationMessage.Type == MessageType.ResponseProposal)
        {
            var data = new Dictionary<string, object>
            {
                { "options", jsonObject["Data"]?["options"]?.ToObject<ResponseOption[]>() }
            };

            objectType.InvokeMember(
                "Data",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic,
                null,
                conversationMessage,
                new object[] { data }
            );
        }

        return conversationMessage;
    }

    /// <summary>
    /// With CanWrite false, Json.NET never calls WriteJson and serializes messages in its default
    /// way.
    /// </summary>
    public override bool CanWrite => false;
}
