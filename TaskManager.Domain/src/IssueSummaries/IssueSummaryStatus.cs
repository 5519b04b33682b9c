/*
 * Processing states of an issue summary. Processing has the implicit value zero.
 */
namespace TaskManager.Domain.IssueSummaries;

public enum IssueSummaryStatus
{
    Processing,
    NotAvailable,
    Available,
    ProcessingError,
}
