/*
 * Typed variant of IBuildIndexes whose Build yields a sequence of IFulltextIndex descriptions for
 * TEntity.
 */
using System.Collections.Generic;
using TaskManager.Infrastructure.Fulltext.Indexation;

namespace TaskManager.Infrastructure.Fulltext.Common;

public interface IBuildIndexes<TEntity> : IBuildIndexes
{
    IEnumerable<IFulltextIndex> Build();
}
