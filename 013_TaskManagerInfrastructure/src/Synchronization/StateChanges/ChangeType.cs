namespace TaskManager.Infrastructure.Synchronization.StateChanges;

public enum ChangeType
{
    /// <summary>
    /// Upsert covers both insert and update.
    /// </summary>
    Upsert,
    Delete
}
