/*
 * Undoes the current user's commands that have run locally but are not yet committed, in one
 * database transaction. GetNotConsentedCommands loads and deserializes those commands. Then the
 * events they wrote are reversed, the materialized views are restored and their changelog is
 * handled, the commands are marked reverted, and transient ones flagged for removal are marked
 * removed. Every step shares one connection and transaction, so a cancellation between steps rolls
 * all of them back together and RevertNotConsentedChanges reports false. RevertCommandEvents
 * reuses only the event-stream step, for a single command in its own transaction.
 */
using TaskManager.Application;
using TaskManager.Common.DataAccess;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Synchronization.Views;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;
using Microsoft.Extensions.Logging;
using static System.Linq.Enumerable;

namespace TaskManager.Infrastructure.Commands;

public class ChangesReversalService
  : IRevertChanges
{
  private readonly IMarkCommandsAsRevertedQueryBuilder _markCommandsAsRevertedQueryBuilder;
  private readonly IMarkCommandsAsRemovedQueryBuilder _markCommandsAsRemovedQueryBuilder;
  /// <summary>
  /// Supplies the user id that limits which queued commands are loaded; it is read once per load.
  /// </summary>
  private readonly UserProfile _userProfile;
  private readonly IDeserializeCommand _deserializeCommand;
  private readonly IDbConnectionFactory _dbConnectionFactory;
  private readonly ICreateCommandsContext _commandsContextFactory;
  private readonly IBuildConsentedViewStateRestorationQuery _consentedViewStateRestorationQueryBuilder;
  private readonly IMaterializedViewsChangelog _materializedViewsChangelog;
  private readonly IBuildCommandEventsReversalQuery _commandEventsReversalQueryBuilder;
  private readonly ILogger _logger;

  public ChangesReversalService(IDbConnectionFactory dbConnectionFactory, ILoggerFactory loggerFactory, ICreateCommandsContext commandsContextFactory,
    IBuildConsentedViewStateRestorationQuery consentedViewStateRestorationQueryBuilder, IDeserializeCommand deserializeCommand,
    IMaterializedViewsChangelog materializedViewsChangelog, IBuildCommandEventsReversalQuery commandEventsReversalQueryBuilder,
    IMarkCommandsAsRevertedQueryBuilder markCommandsAsRevertedQueryBuilder, IMarkCommandsAsRemovedQueryBuilder markCommandsAsRemovedQueryBuilder,
    UserProfile userProfile)
  {
    _consentedViewStateRestorationQueryBuilder = consentedViewStateRestorationQueryBuilder;
    _deserializeCommand = deserializeCommand;
    _materializedViewsChangelog = materializedViewsChangelog;
    _commandEventsReversalQueryBuilder = commandEventsReversalQueryBuilder;
    _markCommandsAsRevertedQueryBuilder = markCommandsAsRevertedQueryBuilder;
    _userProfile = userProfile;
    _markCommandsAsRemovedQueryBuilder = markCommandsAsRemovedQueryBuilder;
    _dbConnectionFactory = dbConnectionFactory;
    _commandsContextFactory = commandsContextFactory;
    // All loggers created here share the fixed category "Commands.ChangesReversal", which is the
    // name to filter on in logging configuration.
    _logger = loggerFactory.CreateLogger("Commands.ChangesReversal");
  }

  /// <summary>
  /// Returns true only when every step ran and the transaction committed. It returns false when
  /// cancellation was seen at any check, or when a step threw inside the transaction; in that case
  /// the error is logged, not thrown. A failure while loading the commands is not caught here and
  /// reaches the caller.
  /// </summary>
  public bool RevertNotConsentedChanges(CancellationToken cancellationToken)
  {
    // Loaded before the connection is opened and outside the try block, so a load error is logged
    // inside GetNotConsentedCommands and then escapes this method.
    var notConsentedCommands = GetNotConsentedCommands();

    // Checked before any database work, so an early cancellation leaves nothing to roll back.
    if (cancellationToken.IsCancellationRequested)
      return false;

    // The connection is opened explicitly because BeginTransaction needs an open connection, and
    // every later step runs on this one connection.
    using (var db = _dbConnectionFactory.Create())
    {
      db.Open();
      using (var transaction = db.BeginTransaction())
        try
        {
          // Events are reversed first, then views, then command rows are marked. All of these run
          // in the same transaction, so a later step's failure or cancellation also discards the
          // earlier ones.
          RevertChangesInEventsStream(notConsentedCommands, db, transaction);

          if (cancellationToken.IsCancellationRequested)
          {
            // Rolling back here discards the event reversal already executed in this transaction.
            transaction.Rollback();
            return false;
          }

          RevertChangesInMaterializedViews(notConsentedCommands, notConsentedCommands, db, transaction);

          if (cancellationToken.IsCancellationRequested)
          {
            transaction.Rollback();
            return false;
          }

          MarkCommandsAsReverted(notConsentedCommands, db, transaction);

          if (cancellationToken.IsCancellationRequested)
          {
            transaction.Rollback();
            return false;
          }

          // No cancellation check follows this last step, so once it is reached the transaction
          // commits.
          RemoveTransientCommandsMarkedForRemoval(notConsentedCommands, db, transaction);

          transaction.Commit();
        }
        catch (Exception exc)
        {
          // Exceptions from any step are logged and turned into false. No explicit Rollback is
          // called; the using block disposes the uncommitted transaction.
          Log.RevertingChangesFailed(_logger, exc);
          return false;
        }
    }

    return true;
  }

  /// <summary>
  /// Reverses the events of one command in its own transaction and commits. Failures are logged and
  /// swallowed, so the caller gets no signal of success or failure.
  /// </summary>
  public void RevertCommandEvents(ICommand command)
  {
    using (var db = _dbConnectionFactory.Create())
    {
      db.Open();
      using (var transaction = db.BeginTransaction())
        try
        {
          RevertChangesInEventsStream(new [] { command }, db, transaction);
          transaction.Commit();
        }
        catch (Exception exc)
        {
          Log.RevertChangesInStreamsFailed(_logger, exc);
        }
    }
  }

  /// <summary>
  /// Restores view state for the reverted commands, drops their changelog entries, then re-applies
  /// the changelog of commands that were not consented but also not reverted. Example: not
  /// consented {A,B,C} and reverted {A,B} means the changelog of A and B is removed and C's is
  /// applied again.
  /// </summary>
  private void RevertChangesInMaterializedViews(IEnumerable<ICommand> notConsentedCommands, IEnumerable<ICommand> revertedCommands, System.Data.IDbConnection db, System.Data.IDbTransaction transaction)
  {
    Log.RevertingChangesInMaterializedViews(_logger);

    _consentedViewStateRestorationQueryBuilder
      .Build(revertedCommands)
      .Execute(db, transaction);

    // Except is lazy and uses default equality. The difference is enumerated twice: once by the
    // count in the log call and once by ApplyChangelogForCommands.
    var notRevertedCommands = notConsentedCommands.Except(revertedCommands);

    Log.RemoveChangelogForRevertedCommands(_logger);
    _materializedViewsChangelog.RemoveChangelogForCommands(revertedCommands, db, transaction);

    Log.ApplyChangelogForNotRevertedCommands(_logger, notRevertedCommands);
    _materializedViewsChangelog.ApplyChangelogForCommands(notRevertedCommands, db, transaction);
  }

  /// <summary>
  /// Loads the current user's commands that were executed but are neither committed nor removed, in
  /// ascending Id order. Each row's data is deserialized with its identifiers, its removal flag and
  /// an empty streams array. Errors are logged and rethrown.
  /// </summary>
  private IEnumerable<ICommand> GetNotConsentedCommands()
  {
    Log.GettingNotConsentedCommands(_logger);

    try
    {
      // Read before the context is created; each row's UserId is compared against its Value.
      var userId = _userProfile.UserId;
      using (var context = _commandsContextFactory.Create())
      {
        // The first ToList runs the database query, so the deserializing Select works in memory
        // over loaded rows. The second ToList fixes the result, so the caller's repeated
        // enumerations do not deserialize again.
        var notConsentedCommands =
          context
            .CommandsQueue
              .Where(x => x.ExecutedAt != null && x.CommittedAt == null && x.RemovedAt == null)
              .Where(x => x.UserId == userId.Value)
            .OrderBy(x => x.Id)
            .ToList()
            .Select(x => _deserializeCommand.Deserialize(
                x.Data,
                x.Id,
                x.AttemptId,
                x.SourceId,
                x.SourceDeviceId,
                x.GroupId,
                x.RemoveDuringReversal,
                Array.Empty<CommandEventsStream>()))
            .ToList();

        Log.GotNotConsentedCommands(_logger, notConsentedCommands);

        return notConsentedCommands;
      }
    }
    catch (Exception ex)
    {
      Log.GettingNotConsentedCommandsFailed(_logger, ex);
      // A bare throw rethrows with the original stack trace once the failure is logged.
      throw;
    }
  }

  /// <summary>
  /// Builds the reversal query for the given commands and runs it on the caller's connection and
  /// transaction. The result of Execute is a map from Type to identity entities, and it is returned
  /// unchanged.
  /// </summary>
  private IDictionary<Type, ICollection<Common.IIdentityEntity>> RevertChangesInEventsStream(IEnumerable<ICommand> commands, System.Data.IDbConnection db, System.Data.IDbTransaction transaction)
  {
    var affectedStreams = _commandEventsReversalQueryBuilder
      .Build(commands)
      .Execute(db, transaction);
    return affectedStreams;
  }

  /// <summary>
  /// Only commands that implement ITransientCommand and have RemoveDuringReversal set are marked as
  /// removed.
  /// </summary>
  private void RemoveTransientCommandsMarkedForRemoval(IEnumerable<ICommand> commands, System.Data.IDbConnection db, System.Data.IDbTransaction transaction)
  {
    // The filter is lazy and is enumerated by both Any and Build.
    var commandsToRemove = commands.OfType<ITransientCommand>()
      .Where(x => x.RemoveDuringReversal)
      .Cast<ICommand>();

    // Returning early means no removal query is built or executed when nothing qualifies,
    // including when the command list is empty.
    if (!commandsToRemove.Any())
      return;

    _markCommandsAsRemovedQueryBuilder
      .Build(commandsToRemove)
      .Execute(db, transaction);
  }

  /// <summary>
  /// Marks every passed command as reverted, transient or not.
  /// </summary>
  private void MarkCommandsAsReverted(IEnumerable<ICommand> commands, System.Data.IDbConnection db, System.Data.IDbTransaction transaction)
  {
    _markCommandsAsRevertedQueryBuilder
      .Build(commands)
      .Execute(db, transaction);
  }

  /// <summary>
  /// LoggerMessage.Define parses each template once when the class initializes, so each log call
  /// only invokes a ready delegate.
  /// </summary>
  private static class Log
  {
    private static readonly Action<ILogger, Exception?>
      _gettingNotConsentedCommandsMessage =
        LoggerMessage.Define(
          logLevel: LogLevel.Trace,
          new EventId(0, nameof(GettingNotConsentedCommands)),
          "Getting not consented commands");

    private static readonly Action<ILogger, Exception?>
      _gettingNotConsentedCommandsFailedMessage =
        LoggerMessage.Define(
          logLevel: LogLevel.Error,
          new EventId(0, nameof(GettingNotConsentedCommandsFailed)),
          "Getting not consented commands failed");

    private static readonly Action<ILogger, string, Exception?>
      _gotNotConsentedCommandsMessage =
        LoggerMessage.Define<string>(
          logLevel: LogLevel.Debug,
          new EventId(0, nameof(GotNotConsentedCommands)),
          "Got not consented commands: [{commandsIds}]");

    private static readonly Action<ILogger, Exception?>
      _revertChangesInStreamsFailedMessage =
        LoggerMessage.Define(
          logLevel: LogLevel.Error,
          new EventId(0, nameof(RevertChangesInStreamsFailed)),
          "Cannot revert changes in streams");

    private static readonly Action<ILogger, Exception?>
        _resettingAffectedEventsStreamsMessage =
        LoggerMessage.Define(
          logLevel: LogLevel.Debug,
          new EventId(0, "ResetAffectedEventsStream"),
          "Resetting affected events streams properties");

    private static readonly Action<ILogger, string, string, Exception?>
      _resettingAffectedEventsStreamsPropertiesFailedMessage =
        LoggerMessage.Define<string, string>(
          logLevel: LogLevel.Warning,
          new EventId(0, "ResetAffectedEventsStreamFailed"),
          "Resetting stream properties failed for stream of type {streamType} with id {streamId}");

    private static readonly Action<ILogger, Exception?>
      _revertingChangesInMaterializedViewsMessage =
        LoggerMessage.Define(
          logLevel: LogLevel.Trace,
          new EventId(0, nameof(RevertingChangesInMaterializedViews)),
          "Reverting changes in materialized views");

    private static readonly Action<ILogger, Exception?>
      _removingChangelogForRevertedCommands =
        LoggerMessage.Define(
          logLevel: LogLevel.Trace,
          new EventId(0, "RemoveRevertedCommandsChangelog"),
          "Removing changelog for reverted commands");

    private static readonly Action<ILogger, int, Exception?>
      _applyingChangelogForNotRevertedCommands =
        LoggerMessage.Define<int>(
          logLevel: LogLevel.Trace,
          new EventId(0, "ApplyNotRevertedCommandsChangelog"),
          "Applying changelog for {commandsCount} not reverted commands");

    private static readonly Action<ILogger, Exception?>
      _revertingChangesFailed =
        LoggerMessage.Define(
          logLevel: LogLevel.Error,
          new EventId(0, nameof(RevertingChangesFailed)),
          "Reverting changes failed");

    public static void GettingNotConsentedCommands(ILogger logger)
    {
      _gettingNotConsentedCommandsMessage(logger, null);
    }

    public static void GettingNotConsentedCommandsFailed(ILogger logger, Exception exception)
    {
      _gettingNotConsentedCommandsFailedMessage(logger, exception);
    }

    /// <summary>
    /// The comma-joined id list is built only when Debug is enabled, because building it enumerates
    /// every command.
    /// </summary>
    public static void GotNotConsentedCommands(ILogger logger, IEnumerable<ICommand> commands)
    {
      if (logger.IsEnabled(LogLevel.Debug))
        _gotNotConsentedCommandsMessage(logger, string.Join(",", commands.Select(x => x.CommandId.ToString())), null);
    }

    public static void RevertChangesInStreamsFailed(ILogger logger, Exception exception)
    {
      _revertChangesInStreamsFailedMessage(logger, exception);
    }

    public static void ResettingAffectedStreamsProperties(ILogger logger)
    {
      _resettingAffectedEventsStreamsMessage(logger, null);
    }

    public static void ResettingStreamPropertiesFailed(ILogger logger, Type streamType, Common.IIdentityEntity affectedStreamKey, Exception exception)
    {
      _resettingAffectedEventsStreamsPropertiesFailedMessage(logger, streamType.Name, affectedStreamKey.ToString(), exception);
    }

    public static void RevertingChangesInMaterializedViews(ILogger logger)
    {
      _revertingChangesInMaterializedViewsMessage(logger, null);
    }

    public static void RemoveChangelogForRevertedCommands(ILogger logger)
    {
      _removingChangelogForRevertedCommands(logger, null);
    }

    public static void ApplyChangelogForNotRevertedCommands(ILogger logger, IEnumerable<ICommand> notRevertedCommands)
    {
      // Count enumerates the lazy sequence it is given, here the Except result.
      _applyingChangelogForNotRevertedCommands(logger, notRevertedCommands.Count(), null);
    }

    public static void RevertingChangesFailed(ILogger logger, Exception exception)
    {
      _revertingChangesFailed(logger, exception);
    }
  }
}
