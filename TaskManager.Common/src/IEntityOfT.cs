namespace TaskManager.Common;

/// <summary>
/// Marks an entity of type T, identified by an Id&lt;T&gt;.
/// </summary>
public interface IEntity<T> : IEntity
{
}
