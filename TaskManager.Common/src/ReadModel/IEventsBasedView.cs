namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// Marks a view that is built from domain events, so its changes are logged and snapshotted.
    /// </summary>
    public interface IEventsBasedView : IView
    {
    }
}
