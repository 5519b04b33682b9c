/*
 * Records a changelog entry, for one command, for each materialized view the tracker reports as
 * changed or deleted. Each entry is built from the view, stamped with the command's CommandId and
 * a reason of "Upsert" or "Delete", then added to the views context. This method only adds the
 * entries and does not save them.
 */
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Журнал изменений материализованных представлений, проводимых командой.
/// </summary>
public class CommandMaterializedViewsChangelog : ILogCommandMaterializedViewsChanges
{
	private readonly IMaterializedViewsContext _context;

	private readonly ITrackCommandViewsChanges _commandViewsChangesTracker;

	private readonly IBuildMaterializedViewsChangelogEntry _viewsChangelogEntryBuilder;

	public CommandMaterializedViewsChangelog(IMaterializedViewsContext context, ITrackCommandViewsChanges commandViewsChangesTracker, IBuildMaterializedViewsChangelogEntry viewsChangelogEntryBuilder)
	{
		this._context = context;
		this._commandViewsChangesTracker = commandViewsChangesTracker;
		this._viewsChangelogEntryBuilder = viewsChangelogEntryBuilder;
	}
	
	public void LogChanges(ICommand command)
	{
		// Changed views are logged first, then deleted ones, and each tracker call runs its own
		// change detection.
		foreach (var view in this._commandViewsChangesTracker.GetChangedViews())
		{
			var changelogEntry = this._viewsChangelogEntryBuilder.BuildLogEntry(view);
			changelogEntry.CommandId = command.CommandId;
			changelogEntry.ChangeReason = "Upsert";
			this._context.Add(changelogEntry);
		}
		
		foreach (var view in this._commandViewsChangesTracker.GetDeletedViews())
		{
			var changelogEntry = this._viewsChangelogEntryBuilder.BuildLogEntry(view);
			changelogEntry.CommandId = command.CommandId;
			changelogEntry.ChangeReason = "Delete";
			this._context.Add(changelogEntry);
		}
	}
}
