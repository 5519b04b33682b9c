namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A repository of one view type whose pending changes can be handed to the storage.
    /// </summary>
    public interface IViewRepository
    {
        void DetectChanges();
    }
}
