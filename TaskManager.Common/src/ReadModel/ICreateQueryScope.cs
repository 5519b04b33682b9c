namespace TaskManager.Common.ReadModel
{
    public interface ICreateQueryScope
    {
        /// <summary>
        /// Each call creates a new query scope.
        /// </summary>
        IQueryScope Create();
    }
}
