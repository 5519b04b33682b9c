using Newtonsoft.Json.Converters;

namespace TaskManager.Common.Converters;

/// <summary>
/// Writes an enum as its name and reads it from the name or the number.
/// </summary>
public class EnumAsStringConverter : StringEnumConverter
{
}
