using System.Collections;
using System.Collections.Generic;

namespace TaskManager.Extensions.Logging;

/// <summary>
/// Logger scope state naming the entity a piece of work runs for; the id is logged under
/// "entityId".
/// </summary>
public class EntityLogState<T> : IReadOnlyList<KeyValuePair<string, object?>>
{
    private readonly KeyValuePair<string, object?> _entityId;

    public EntityLogState(T entityId)
    {
        _entityId = new KeyValuePair<string, object?>("entityId", entityId?.ToString());
    }

    public int Count => 1;

    public KeyValuePair<string, object?> this[int index] => _entityId;

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator()
    {
        yield return _entityId;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => $"entityId:{_entityId.Value}";
}
