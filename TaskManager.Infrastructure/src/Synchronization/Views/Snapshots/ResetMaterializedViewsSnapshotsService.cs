using System.Data;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.Views.Snapshots;
using TaskManager.ReadModel;

namespace TaskManager.Infrastructure.Synchronization.Views.Snapshots;

/// <summary>
/// Сервис обнуления снимков состояния материализованных представлений
/// </summary>
public class ResetMaterializedViewsSnapshotsService : IResetMaterializedViewsSnapshots
{
	private readonly IDbConnection _dbConnection;
	
	private readonly IBuildMaterializedViewsSnapshotsResetQuery _resetQueryBuilder;

	private readonly IBuildMaterializedViewSnapshotType _snapshotTypeBuilder;

	public ResetMaterializedViewsSnapshotsService(IDbConnection dbConnection, IBuildMaterializedViewsSnapshotsResetQuery resetQueryBuilder, IBuildMaterializedViewSnapshotType snapshotTypeBuilder)
	{
		this._dbConnection = dbConnection;
		this._resetQueryBuilder = resetQueryBuilder;
		this._snapshotTypeBuilder = snapshotTypeBuilder;
	}

	/// <summary>
	/// Метод обнуления данных всех таблиц снимков состояния материализованных представлений
	/// </summary>
	public void ResetAll()
	{
		var query = this._resetQueryBuilder.BuildQueryForAllViews();
		query.Execute(this._dbConnection);
	}
	
	/// <summary>
	/// Метод обнуления данных таблицы снимков состояния конкретного материализованного представления
	/// </summary>
	public void ResetFor<TView>() where TView : IView
	{
		var snapshotType = this._snapshotTypeBuilder.Build(typeof(TView));
		var query = this._resetQueryBuilder.BuildQueryForType(snapshotType);
		query.Execute(this._dbConnection);
	}
}
