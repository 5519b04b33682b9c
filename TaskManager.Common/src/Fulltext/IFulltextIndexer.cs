using System;

namespace TaskManager.Common.Fulltext
{
    /// <summary>
    /// A per-user full-text indexer; disposing it releases its index writers.
    /// </summary>
    public interface IFulltextIndexer : IDisposable
    {
    }
}
