namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A views repository whose view type is known only at run time.
    /// </summary>
    public interface IViewRepository
    {
        void DetectChanges();
    }
}
