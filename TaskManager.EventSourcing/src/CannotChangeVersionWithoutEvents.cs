/*
 * Exception without message or data; callers recognise this failure by its type alone.
 */
namespace TaskManager.EventSourcing
{
    public class CannotChangeVersionWithoutEvents : Exception
    {
    }
}
