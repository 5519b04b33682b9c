/*
 * Summary states Processing, NotAvailable, Available and ProcessingError, numbered 0 to 3.
 */
namespace TaskManager.ReadModel.IssueSummaries;

public enum IssueSummaryStatus
{
    Processing,
    NotAvailable,
    Available,
    ProcessingError
}
