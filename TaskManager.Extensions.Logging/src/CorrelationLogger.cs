using System.Collections.Generic;

namespace TaskManager.Extensions.Logging;

/// <summary>
/// The state of a correlation logging scope: its one key carries the correlation id.
/// </summary>
public class CorrelationLogger<T> : Dictionary<string, object?>
{
    public CorrelationLogger(T correlationId)
    {
        this["correlationId"] = correlationId;
    }

    public override string ToString() => $"correlationId:{this["correlationId"]}";
}
