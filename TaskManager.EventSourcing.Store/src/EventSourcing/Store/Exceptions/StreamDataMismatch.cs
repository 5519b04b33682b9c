/*
 * Exception type that only passes its message to the base Exception.
 */
namespace TaskManager.EventSourcing.Store.Exceptions;

public class StreamDataMismatch : Exception
{
	public StreamDataMismatch(string message) :
		base(message)
	{
	}
}
