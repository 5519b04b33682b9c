using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using TaskManager.Common;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

/// <summary>
/// Stores an Id&lt;T&gt; as its string value.
/// </summary>
public class IdValueConverter<T> : ValueConverter<Id<T>, string>
{
    public IdValueConverter(ConverterMappingHints? mappingHints = null)
        : base(id => id.Value, value => new Id<T>(value), mappingHints)
    {
    }
}
