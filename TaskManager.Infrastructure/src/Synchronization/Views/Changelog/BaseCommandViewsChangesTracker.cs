/*
 * Reports which materialized view entities the DbContext holds as added or modified, or as
 * deleted. Each call first lets the detector update the context. If automatic detection is off, it
 * then runs EF change detection. Only after that does it read the change tracker entries, keeping
 * those whose entity implements IEventsBasedView.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Отслеживатель изменений материализованных представлений в ходе обработки команды.
/// </summary>
public abstract class BaseCommandViewsChangesTracker : ITrackCommandViewsChanges
{
	private readonly DbContext _context;
	
	private readonly IDetectMaterializedViewsChanges _materializedViewChangesDetector;

	protected BaseCommandViewsChangesTracker(DbContext context, IDetectMaterializedViewsChanges materializedViewChangesDetector)
	{
		_context = context;
		_materializedViewChangesDetector = materializedViewChangesDetector;
	}

	/// <inheritdoc />
	public IEnumerable<IEventsBasedView> GetChangedViews()
	{
		bool IsChanged(EntityEntry x) => x.State == EntityState.Modified || x.State == EntityState.Added;
		// The detector runs before the tracker is read so that its changes already show in the
		// entry states.
		_materializedViewChangesDetector.DetectChanges(_context);
		// With AutoDetectChangesEnabled true, Entries() detects changes itself. Otherwise this
		// explicit call is needed, or edits made to tracked entities would be missed.
		if (!_context.ChangeTracker.AutoDetectChangesEnabled)
		{
			_context.ChangeTracker.DetectChanges();
		}
		var changedViews = new List<IEventsBasedView>();
		// ToList copies the filtered entries before the loop. Unchanged and detached entries are
		// left out.
		foreach (var entry in _context.ChangeTracker.Entries().Where(IsChanged).ToList())
		{
			if (entry.Entity is IEventsBasedView view)
			{
				changedViews.Add(view);
			}
		}

		return changedViews;
	}

	/// <inheritdoc />
	public IEnumerable<IEventsBasedView> GetDeletedViews()
	{
		bool IsDeleted(EntityEntry x) => x.State == EntityState.Deleted;
		_materializedViewChangesDetector.DetectChanges(_context);
		if (!_context.ChangeTracker.AutoDetectChangesEnabled)
		{
			_context.ChangeTracker.DetectChanges();
		}
		var deletedViews = new List<IEventsBasedView>();
		foreach (var entry in _context.ChangeTracker.Entries().Where(IsDeleted).ToList())
		{
			if (entry.Entity is IEventsBasedView view)
			{
				deletedViews.Add(view);
			}
		}

		return deletedViews;
	}
}
