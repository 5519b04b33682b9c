namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A read model query; QueryExecutor awaits its public ExecuteAsync method, resolving the parameters.
    /// </summary>
    public interface IAsyncQuery<T>
    {
    }
}
