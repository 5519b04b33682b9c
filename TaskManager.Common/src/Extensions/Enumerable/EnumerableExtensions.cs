using System.Linq;

namespace TaskManager.Common.Extensions.Enumerable;

public static class EnumerableExtensions
{
	/// <summary>
	/// Makes IEnumerable of single element that, actually, could be reached by dictionary lookups and Except method, for .Except values are still required to enumerable even if there's only single item 
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="item"></param>
	/// <returns></returns>
	public static IEnumerable<T> ToEnumerable<T>(this T item)
	{
		yield return item;
	}

	/// <summary>
	/// Orders elements according to outer sequence.
	/// </summary>
	/// <param name="source">Sequence which elements will be ordered by outer sequence</param>
	/// <param name="order">Outer sequence according to which source should be ordered</param>
	/// <param name="idSelector">Func asking for key used to compare outer sequence with source sequence</param>
	public static IEnumerable<T> OrderBySequence<T, TId>(
		this IEnumerable<T> source,
		IEnumerable<TId> order,
		Func<T, TId> idSelector)
	{
		// The lookup keeps every source item per key, so duplicates are all returned together.
		var lookup = source.ToLookup(
			idSelector,
			t => t);

		// Items whose key is not in order are dropped; a key repeated in order repeats its items.
		foreach (var id in order)
			foreach (var t in lookup[id])
				yield return t;
	}

	public static IEnumerable<T> OrderBySequenceContaining<T, TId>(
		this IEnumerable<T> source,
		IEnumerable<TId> order,
		Func<T, IEnumerable<TId>> idSelector)
	{
		// The source is enumerated once; this is O(order × source) and yields an item once for
		// each matching id.
		var lookupSource = source.ToArray();

		foreach (var id in order)
			foreach (var t in lookupSource)
				if (idSelector(t).Contains(id))
					yield return t;
	}

	/// <summary>
	/// Set semantics of Except also remove duplicates from the result.
	/// </summary>
	public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T value)
	{
		return source.Except(value.Yield());
	}

	public static IEnumerable<T> Yield<T>(this T item)
	{
		yield return item;
	}
}
