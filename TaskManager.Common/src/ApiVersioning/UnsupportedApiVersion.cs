namespace TaskManager.Common.ApiVersioning;

/// <summary>
/// The server no longer supports the API version this client speaks (it answered 412).
/// </summary>
public class UnsupportedApiVersion : Exception
{
    public UnsupportedApiVersion() : base("Unsupported API version")
    {
    }
}
