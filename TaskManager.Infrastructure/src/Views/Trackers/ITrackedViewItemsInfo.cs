/*
 * Holds collected view items split into new ones, wrapped in NewItem<T>, changed ones and removed
 * ones.
 */
using System.Collections.Generic;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views.Trackers;

public interface ITrackedViewItemsInfo<T>
    where T : class, IView
{
    IEnumerable<NewItem<T>> NewItems { get; }
    IEnumerable<T> ChangedItems { get; }
    IEnumerable<T> RemovedItems { get; }
}
