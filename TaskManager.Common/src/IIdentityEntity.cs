namespace TaskManager.Common;

/// <summary>
/// An entity identifier, whatever the entity type, by its string value.
/// </summary>
public interface IIdentityEntity
{
    string Value { get; }
}
