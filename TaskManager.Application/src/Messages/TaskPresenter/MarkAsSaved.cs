/*
 * Marker message with no data; only this assembly can create it.
 */
namespace TaskManager.Application.Messages.TaskPresenter
{
    public sealed class MarkAsSaved
    {
        internal MarkAsSaved() { }
    }
}
