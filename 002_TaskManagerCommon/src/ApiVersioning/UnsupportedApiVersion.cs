namespace TaskManager.Common.ApiVersioning;

/// <summary>
/// The remote API no longer supports the API version this program speaks (it answered 412).
/// </summary>
public class UnsupportedApiVersion : Exception
{
    public UnsupportedApiVersion() : base("Unsupported API version.")
    {
    }
}
