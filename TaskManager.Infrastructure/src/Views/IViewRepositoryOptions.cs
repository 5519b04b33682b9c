namespace TaskManager.Infrastructure.Views;

public interface IViewRepositoryOptions
{
    /// <summary>
    /// Determines whether to load view from cache only or attempt to load view from
    /// underlying data source on cache miss.
    /// </summary>
    bool UseOnlyCache { get; }
}
