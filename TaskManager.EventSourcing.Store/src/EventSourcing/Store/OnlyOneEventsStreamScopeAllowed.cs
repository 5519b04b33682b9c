/*
 * Exception type with no message or members of its own.
 */
namespace TaskManager.EventSourcing.Store;

public class OnlyOneEventsStreamScopeAllowed : Exception
{
}
