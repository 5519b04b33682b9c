using TaskManager.EventSourcing.Events;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

/// <summary>
/// Gives each fetch run a fresh random identifier so its state changes can be correlated.
/// </summary>
public class FetchStateChangeCorrelationToken : IStateChangeCorrelationToken
{
    public FetchStateChangeCorrelationToken()
    {
        Value = Guid.NewGuid().ToString();
    }

    public string Value { get; }

    /// <summary>
    /// The value, as the central server's requests carry it.
    /// </summary>
    public override string ToString() => Value;
}
