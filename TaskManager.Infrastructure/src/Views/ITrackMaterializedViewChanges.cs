/*
 * Declares a tracker that records views as changed or deleted, each with its change source, and
 * reports them as ViewsChanges grouped by view Type.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views;

public interface ITrackMaterializedViewChanges
{
    void MarkChanged(IView view, IMaterializedViewChangeSource source);
    void MarkDeleted(IView view, IMaterializedViewChangeSource source);
    IReadOnlyDictionary<Type, ViewsChanges> GetChangesByViewType();
}
