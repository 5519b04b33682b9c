/*
 * Orders mappers by the position of the first listed type that each mapper's own runtime type is
 * assignable to.
 */
namespace TaskManager.EventSourcing.Store;

public class StreamMappersOrderComparer : IComparer<IMapEventStream>
{
	readonly Type[] _streamsOrder;

	public StreamMappersOrderComparer(IEnumerable<Type> streamsOrder)
	{
		_streamsOrder = streamsOrder.ToArray();
	}

	public int Compare(IMapEventStream? x, IMapEventStream? y)
	{
		var xType = x!.GetType();
		var yType = y!.GetType();

		int? firstMatchIndex = null;
		int? secondMatchIndex = null;

		for (int i = 0; i < _streamsOrder.Length; i++)
		{
			var type = _streamsOrder[i];
			if (firstMatchIndex is null && type.IsAssignableFrom(xType))
			{
				firstMatchIndex = i;
			}

			if (secondMatchIndex is null && type.IsAssignableFrom(yType))
			{
				secondMatchIndex = i;
			}

			if (firstMatchIndex is not null && secondMatchIndex is not null)
			{
				break;
			}
		}

		if (firstMatchIndex is null && secondMatchIndex is null)
		{
			return 0;
		}

		// Unmatched mappers count as int.MaxValue, so they sort last: with order [A, B], indices 0
		// and 1 give -1, and index 1 against an unmatched mapper gives a positive result.
		return (firstMatchIndex ?? int.MaxValue) - (secondMatchIndex ?? int.MaxValue);
	}
}
