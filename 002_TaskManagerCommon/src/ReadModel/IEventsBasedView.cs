namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A view built from domain events, so it has a changelog and snapshots.
    /// </summary>
    public interface IEventsBasedView : IView
    {
    }
}
