/*
 * Turns balloon items into JSON and back with one shared settings object, so the text stored by
 * the queue can be read back into the right concrete class.
 */
using Newtonsoft.Json;
using TaskManager.Infrastructure.Serialization.Converters;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public class BalloonNotificationsSerializer:IDeserializeBalloonNotifications, ISerializeBalloonNotifications
{
    private readonly JsonSerializer _jsonSerializer;
    private readonly JsonSerializerSettings _settings;


    public BalloonNotificationsSerializer()
    {
        // TypeNameHandling.All writes the type name into the JSON, which lets Deserialize target
        // the IBalloonNotificationItem interface. The two converters apply in both directions.
        _settings = new JsonSerializerSettings 
                    { 
                        TypeNameHandling  = TypeNameHandling.All,
                        ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                        Converters = 
                        {
                            new ReactionTypeConverter(),
                            new UserAliasConverter(),
                        }
                    };
        
        _jsonSerializer = JsonSerializer.CreateDefault(_settings);
    }
    
    
    public IBalloonNotificationItem Deserialize(TextReader data)
    {
        using (var jsonReader = new JsonTextReader(data))
        {
            return _jsonSerializer.Deserialize<IBalloonNotificationItem>(jsonReader);
        }
    }

    public string Serialize(IBalloonNotificationItem notification)
    {
        // Uses JsonConvert with the same settings instead of _jsonSerializer, so the output
        // matches what the reading side expects.
        return JsonConvert.SerializeObject(notification, _settings);
    }
}
