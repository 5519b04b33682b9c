namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A read model query; QueryExecutor calls its public Execute method, resolving the parameters.
    /// </summary>
    public interface IQuery<T>
    {
    }
}
