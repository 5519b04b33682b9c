namespace TaskManager.Infrastructure.Views.Snapshots;

/// <summary>
/// Marks the runtime-built snapshot types that keep the last consented state of a view.
/// </summary>
public interface IViewSnapshot
{
}
