/*
 * Contract for draining stored messages to their handlers, called by the hosted service.
 */
namespace TaskManager.Messaging;

public interface IDispatchPendingMessages
{
    void Dispatch();
}
