namespace TaskManager.EventSourcing.Store;

/// <summary>
/// Marks a mapping descriptor whose column gets a constant rather than a property value.
/// </summary>
public interface IMapConstantValue
{
}
