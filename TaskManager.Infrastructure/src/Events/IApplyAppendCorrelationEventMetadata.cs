namespace TaskManager.Infrastructure.Events;

/// <summary>
/// An events stream that stamps the correlation data on the events itself while appending them.
/// </summary>
public interface IApplyAppendCorrelationEventMetadata
{
    IApplyCorrelationId AppendCorrelationMetadata { get; set; }
}
