/*
 * Exception type that only passes its message to the base Exception.
 */
namespace TaskManager.EventSourcing.Store.Exceptions;

public class SnapshotNotSupported : Exception
{
	public SnapshotNotSupported(string message) :
		base(message)
	{
	}
}
