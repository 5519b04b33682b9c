/*
 * Wraps any object as an HTTP body that Newtonsoft.Json serializes straight into the outgoing
 * stream when the content is sent, and labels it application/json.
 */
using System.Net;
using Newtonsoft.Json;

namespace TaskManager.Infrastructure.Http;

public class JsonContent : HttpContent
{
    private readonly object _data;
    private readonly JsonSerializer _serializer;
    private static readonly JsonSerializer DefaultSerializer = JsonSerializer.CreateDefault();
    
    public JsonContent(object data) : this(data, DefaultSerializer)
    {
    }

    public JsonContent(object data, JsonSerializer serializer)
    {
        _data = data;
        _serializer = serializer;
        Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
    }
    
    protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context)
    {
        // leaveOpen keeps the caller's stream open when the writers are disposed, and disposing
        // them flushes the JSON before the method returns.
        using(var streamWriter = new StreamWriter(stream, leaveOpen: true))
        using(var jsonWriter = new JsonTextWriter(streamWriter))
        {
            _serializer.Serialize(jsonWriter, _data);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returning false leaves the length unknown, so no Content-Length is precomputed for this
    /// body.
    /// </summary>
    protected override bool TryComputeLength(out long length)
    {
        length = 0;
        return false;
    }
}
