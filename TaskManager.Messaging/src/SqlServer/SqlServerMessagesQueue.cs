/*
 * Implements the queue over three stored procedures in the messages schema, with a new connection
 * for every call. Messages are stored as JSON with embedded type names, so Peek can rebuild the
 * concrete type through IMessage. Enqueue logs failures, rethrows them, and counts successful
 * stores.
 */
namespace TaskManager.Messaging.SqlServer;

using Abstractions.Messages;
using Common;
using Diagnostic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Data;
using Microsoft.Data.SqlClient;

internal class SqlServerMessagesQueue : IMessagesQueue
{
    private readonly ILogger _logger;
    private readonly JsonSerializerSettings _serializerSettings;
    private readonly ISqlConnectionFactory _connectionFactory;

    public SqlServerMessagesQueue(ISqlConnectionFactory connectionFactory, ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("SqlServerMessagesQueue");
        // TypeNameHandling.All writes a $type for every object; without it, deserializing to the
        // IMessage interface would have no concrete type to create.
        _serializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            Converters = new List<JsonConverter> { new DeviceIdConverter() }
        };

        _connectionFactory = connectionFactory;
    }

    public IMessage? Peek()
    {
        using var connection = _connectionFactory.Create();
        using var command = connection.CreateCommand();
        command.CommandText = "messages.Peek";
        command.CommandType = CommandType.StoredProcedure;
        connection.Open();

        // ExecuteScalar returns null when there are no rows and DBNull for a null column; the as
        // cast turns both into null, meaning an empty queue.
        var message = command.ExecuteScalar() as string;

        return message is null ? null : JsonConvert.DeserializeObject<IMessage>(message, _serializerSettings);
    }

    public void Dequeue(IMessage message)
    {
        using var connection = _connectionFactory.Create();
        using var command = connection.CreateCommand();
        command.CommandText = "messages.Dequeue";
        command.CommandType = CommandType.StoredProcedure;
        // Rows are identified only by the message id.
        command.Parameters.AddWithValue("@MessageId", message.Id);
        connection.Open();
        command.ExecuteNonQuery();
    }

    public void Enqueue(IMessage message)
    {
        try
        {
            var data = JsonConvert.SerializeObject(message, _serializerSettings);

            using var connection = _connectionFactory.Create();
            using var command = connection.CreateCommand();
            command.CommandText = "messages.Store";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@MessageId", message.Id);
            command.Parameters.AddWithValue("@Data", data);
            connection.Open();
            command.ExecuteNonQuery();

            // The counter is incremented only after the command succeeds.
            MessageQueueStoreEventSource.Instance.IncrementStoredMessagesCount(1);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error enqueuing message");

            // Rethrowing keeps the stack trace and stops PersistableMessagesBus.Publish before it
            // reaches the in-memory bus.
            throw;
        }
    }
}
