using Newtonsoft.Json;

namespace TaskManager.Infrastructure.EF.ValueConversion;

public partial class ObjectGraphJsonConverter<T>
{
	/// <summary>
	/// Stores the object graph as json with its type names; convertNulls also hands null values to
	/// the conversion instead of leaving them null in the column.
	/// </summary>
	public ObjectGraphJsonConverter(bool convertNulls)
		: base(
			value => JsonConvert.SerializeObject(value, Settings),
			json => JsonConvert.DeserializeObject<T>(json, Settings),
			convertNulls)
	{
	}
}
