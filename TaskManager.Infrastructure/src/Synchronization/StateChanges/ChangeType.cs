namespace TaskManager.Infrastructure.Synchronization.StateChanges;

public enum ChangeType
{
    /// <summary>
    /// Upsert covers both insert and update.
    /// </summary>
    Upsert,
    /// <summary>The name some callers use for Upsert.</summary>
    Add = Upsert,
    /// <summary>The name some callers use for Upsert.</summary>
    Update = Upsert,
    Delete
}
