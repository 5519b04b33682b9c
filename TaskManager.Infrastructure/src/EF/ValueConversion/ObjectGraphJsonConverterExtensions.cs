using TaskManager.Infrastructure.EF.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Infrastructure.EF.ValueConversion;

public static class ObjectGraphJsonConverterExtensions
{
	public static PropertyBuilder<T> StoreAsJson<T>(this PropertyBuilder<T> builder, bool convertNulls = false) where T : class, new() // new contraint required by JsonConvert deserialization
	{
		var contractResolver = new ObjectGraphJsonConverter<T>(convertNulls);
		return builder.HasConversion(contractResolver);
	}

	/// <summary>
	/// The same without converting nulls. The converter always writes the type names
	/// (TypeNameHandling.All), whatever storeType says.
	/// </summary>
	public static PropertyBuilder<T> StoreAsJson<T>(this PropertyBuilder<T> builder, bool? storeType) where T : class, new()
		=> builder.StoreAsJson();
}
