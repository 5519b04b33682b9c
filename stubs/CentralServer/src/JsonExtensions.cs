// Stand-in for the central server: reads the JSON bodies the clients send, whose property names
// are PascalCase (Newtonsoft defaults) or camelCase (anonymous objects), so lookups ignore case.
using System.IO.Compression;
using System.Text.Json;

namespace CentralServer;

public static class JsonExtensions
{
    public static JsonElement? Property(this JsonElement element, string name)
    {
        if (element.ValueKind != JsonValueKind.Object)
            return null;
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                return property.Value;
        }
        return null;
    }

    public static string? Text(this JsonElement element, string name) => element.Property(name) switch
    {
        { ValueKind: JsonValueKind.String } value => value.GetString(),
        { ValueKind: JsonValueKind.Number } value => value.GetRawText(),
        _ => null,
    };

    public static int Number(this JsonElement element, string name) =>
        element.Property(name) is { ValueKind: JsonValueKind.Number } value ? value.GetInt32() : 0;

    public static IEnumerable<JsonElement> Items(this JsonDocument? document) =>
        document?.RootElement.ValueKind == JsonValueKind.Array ? document.RootElement.EnumerateArray() : [];

    /// <summary>
    /// The request body as JSON; "text/json+gzip" bodies are unzipped first. An empty body gives
    /// null.
    /// </summary>
    public static async Task<JsonDocument?> ReadJson(this HttpRequest request)
    {
        var body = request.Body;
        if (request.ContentType?.Contains("gzip", StringComparison.OrdinalIgnoreCase) == true)
            body = new GZipStream(body, CompressionMode.Decompress);
        using var buffer = new MemoryStream();
        await body.CopyToAsync(buffer);
        if (buffer.Length == 0)
            return null;
        buffer.Position = 0;
        return await JsonDocument.ParseAsync(buffer);
    }
}
