/*
 * Outcome of an events fetch; NotFetched is declared first, so it is the default zero value.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

public enum EventsFetchStatus
{
    NotFetched,
    Success,
    Error
}
