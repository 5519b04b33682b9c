/*
 * Runs one command by validating it and then passing it to its handler, both resolved from a child
 * Autofac scope created for each call. That scope registers the caller's events tracker as
 * ITrackStoredEvents, so components resolved inside it can receive this tracker. Disposing the
 * scope at the end releases what it created. Validators run in order before the handler, so an
 * exception from any validator stops execution before the handler runs. Progress and handling time
 * are logged through precompiled messages.
 */
using Autofac;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Linq;

namespace TaskManager.Infrastructure.Commands
{
  public class CommandsExecutor : IExecuteCommand
  {
    private readonly ILifetimeScope _parentScope;
    private readonly ILogger _logger;

    public CommandsExecutor(ILoggerFactory loggerFactory, ILifetimeScope parentScope)
    {
      _logger = loggerFactory.CreateLogger("Commands.Executor");
      _parentScope = parentScope;
    }

    /// <summary>
    /// Lookups use the command's runtime type, while the casts use TCommand. The factories must
    /// return validators implementing IValidateCommand&lt;TCommand&gt; and a handler implementing
    /// IHandleCommand&lt;TCommand&gt;; otherwise Cast or the explicit cast throws
    /// InvalidCastException.
    /// </summary>
    public void Execute<TCommand>(ITrackStoredEvents eventsTracker, TCommand command) where TCommand : ICommand
    {
      Log.CommandExecuting(_logger, command);
      var commandType = command.GetType();

      // The scope is tagged "commands-executor", and the tracker instance is registered for this
      // scope only.
      using (var scope = _parentScope.BeginLifetimeScope("commands-executor", sb =>
        sb.RegisterInstance(eventsTracker).As<ITrackStoredEvents>()))
      {
        var handlers = scope.Resolve<ICreateCommandHandler>();

        var validators = scope.Resolve<ICreateCommandValidators>().Create(commandType);

        foreach (var v in validators.Cast<IValidateCommand<TCommand>>())
        {
          Log.ValidatingCommand(_logger, v);
          v.Validate(command);
        }

        Log.CommandValidated(_logger);

        var commandHandler = (IHandleCommand<TCommand>)handlers.Create(commandType);

        Log.HandlingCommand(_logger, commandHandler);

        // The stopwatch covers only Handle, not validation or resolution.
        var stopWatch = Stopwatch.StartNew();
        commandHandler.Handle(command);
        stopWatch.Stop();

        Log.CommandHandled(_logger, stopWatch.Elapsed);
      }
    }

    private static class Log
    {
      /// <summary>
      /// Each level is stored once and used both in Define and in the IsEnabled guard, so the two
      /// stay in step.
      /// </summary>
      private static readonly LogLevel _commandExecutingLoggingLevel = LogLevel.Trace;
      private static readonly Action<ILogger, string, string, Exception?>
        _commandExecutingMessage =
          LoggerMessage.Define<string, string>(
            logLevel: _commandExecutingLoggingLevel,
            new EventId(0, nameof(CommandExecuting)),
            "Executing command {commandType} with id: {commandId}");

      private static readonly LogLevel _validatingCommandLoggingLevel = LogLevel.Trace;
      private static readonly Action<ILogger, string, Exception?>
        _validatingCommandMessage =
        LoggerMessage.Define<string>(
            logLevel: _validatingCommandLoggingLevel,
            new EventId(0, nameof(ValidatingCommand)),
            "Validating command using {validatorType} validator");

      private static readonly Action<ILogger, Exception?>
        _commandValidatedMessage =
        LoggerMessage.Define(
            logLevel: LogLevel.Debug,
            new EventId(0, nameof(CommandValidated)),
            "Command validated");

      private static readonly LogLevel _handlingCommandLoggingLevel = LogLevel.Trace;
      private static readonly Action<ILogger, string, Exception?>
        _handlingCommandMessage =
        LoggerMessage.Define<string>(
            logLevel: _handlingCommandLoggingLevel,
            new EventId(0, nameof(HandlingCommand)),
            "Using {handlerType} as command handler");

      private static readonly Action<ILogger, double, Exception?>
        _commandHandledMessage =
        LoggerMessage.Define<double>(
            logLevel: LogLevel.Debug,
            new EventId(0, nameof(CommandHandled)),
            "Command handled in {took}ms");

      public static void CommandExecuting<TCommand>(ILogger logger, TCommand command)
        where TCommand : ICommand
      {
        // The guard skips the GetType and ToString work when Trace logging is off.
        if (logger.IsEnabled(_commandExecutingLoggingLevel))
        {
          var commandTypeName = command.GetType().Name;
          var commandId = command.CommandId.ToString();
          _commandExecutingMessage(logger, commandTypeName, commandId, null);
        }
      }

      public static void ValidatingCommand<TCommand>(ILogger logger, IValidateCommand<TCommand> validator)
        where TCommand : ICommand
      {
        if (logger.IsEnabled(_validatingCommandLoggingLevel))
        {
          var validatorTypeName = validator.GetType().Name;
          _validatingCommandMessage(logger, validatorTypeName, null);
        }
      }

      public static void CommandValidated(ILogger logger)
      {
        _commandValidatedMessage(logger, null);
      }

      public static void HandlingCommand<TCommand>(ILogger logger, IHandleCommand<TCommand> handler)
        where TCommand : ICommand
      {
        if (logger.IsEnabled(_handlingCommandLoggingLevel))
          _handlingCommandMessage(logger, handler.GetType().Name, null);
      }

      public static void CommandHandled(ILogger logger, TimeSpan elapsed)
      {
        // Elapsed is logged as fractional milliseconds; for example, 1.5 ms is written as 1.5.
        _commandHandledMessage(logger, elapsed.TotalMilliseconds, null);
      }
    }
  }
}
