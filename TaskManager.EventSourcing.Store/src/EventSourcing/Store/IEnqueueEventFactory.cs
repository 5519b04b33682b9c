/*
 * Creates an event-enqueuing object bound to the given database transaction.
 */
using System.Data;
using TaskManager.EventSourcing.Queue;

namespace TaskManager.EventSourcing.Store;

public interface IEnqueueEventFactory
{
	IEnqueueEvent Create(IDbTransaction transaction);
}
