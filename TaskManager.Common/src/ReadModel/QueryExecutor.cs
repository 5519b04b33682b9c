/*
 * Runs read-model query objects by reflection. For each runtime query type it finds the public
 * instance Execute method, or ExecuteAsync when the type implements IAsyncQuery<>. It records each
 * parameter's type and position in a descriptor cached in a static dictionary shared by all
 * executors. Every call then opens a scope from the factory, resolves each parameter type from
 * that scope, and invokes the method on the query object while QueryExecutorEventsSource times the
 * call under the query type's name. The nested Log class holds the trace messages written between
 * these steps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace TaskManager.Common.ReadModel
{
    public class QueryExecutor : IReadModel
    {
        /// <summary>
        /// Keyed by the query's runtime type and never cleared, so each type is described by
        /// reflection once per process.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, QueryDescriptor> QueriesDescriptors = new ConcurrentDictionary<Type, QueryDescriptor>();
        private static readonly Type AsyncQueryType = typeof(IAsyncQuery<>);
        private readonly ICreateQueryScope _lifetimeScopeFactory;
        private readonly ILogger _logger;

        public QueryExecutor(ILoggerFactory loggerFactory,
            ICreateQueryScope lifetimeScopeFactory)
        {
            this._lifetimeScopeFactory = lifetimeScopeFactory;
            this._logger = loggerFactory.CreateLogger("ReadModel.QueryExecutor");
        }

        /// <summary>
        /// The Execute result is cast to T, so a null result throws when T is a value type.
        /// </summary>
        public T Query<T>(IQuery<T> query)
        {
            Log.ExecutingSyncQuery(_logger);
            var queryType = query.GetType();

            Log.BuildingQueryDescriptor(_logger);
            QueryDescriptor descriptor = null;
            // Two threads that miss at the same moment may both build a descriptor. TryAdd keeps
            // the first, and the other thread still uses its own, which describes the same method.
            if (!QueriesDescriptors.TryGetValue(queryType, out descriptor))
            {
                descriptor = DescribeExecuteMethod(queryType);
                QueriesDescriptors.TryAdd(queryType, descriptor);
            }

            Log.InitializingParameters(_logger);
            // Sized to the method's parameter count. Each slot is filled below because every
            // descriptor carries a distinct position from 0 to count-1.
            var parameters = new object[descriptor.ParametersCount];

            Log.BeginningQueryLifetimeScope(_logger);
            using (var scope = _lifetimeScopeFactory.Create())
            {
                Log.ResolvingQueryParameters(_logger);
                foreach (var parameter in descriptor.TypeParametersDescriptors)
                {
                    // Every parameter of the query method comes from the scope, so a query's own
                    // inputs must live on the query object rather than in the method signature.
                    parameters[parameter.Index] = scope.Resolve(parameter.Type);
                }

                Log.InvokingQueryMethod(_logger);
                // The timing key is the type's short Name without namespace, so same-named query
                // types in different namespaces share one counter.
                using (QueryExecutorEventsSource.Instance
                    .Observe("QueryName", queryType.Name))
                {
                    // The scope is disposed after Execute returns. An exception thrown inside
                    // Execute reaches the caller wrapped in TargetInvocationException.
                    return (T)descriptor.Method.Invoke(query, parameters.ToArray());
                }
            }
        }

        /// <summary>
        /// The compiler picks this overload for an IAsyncQuery&lt;T&gt; argument. The descriptor
        /// cache is shared with the sync path because both key on the runtime type.
        /// </summary>
        public async Task<T> Query<T>(IAsyncQuery<T> query)
        {
            Log.ExecutingAsyncQuery(_logger);
            var queryType = query.GetType();

            Log.BuildingQueryDescriptor(_logger);
            QueryDescriptor descriptor = null;
            if (!QueriesDescriptors.TryGetValue(queryType, out descriptor))
            {
                descriptor = DescribeExecuteMethod(queryType);
                QueriesDescriptors.TryAdd(queryType, descriptor);
            }

            Log.InitializingParameters(_logger);
            var parameters = new object[descriptor.ParametersCount];

            Log.BeginningQueryLifetimeScope(_logger);
            using (var scope = _lifetimeScopeFactory.Create())
            {
                Log.ResolvingQueryParameters(_logger);
                foreach (var parameter in descriptor.TypeParametersDescriptors)
                {
                    parameters[parameter.Index] = scope.Resolve(parameter.Type);
                }

                Log.InvokingQueryMethod(_logger);
                using (QueryExecutorEventsSource.Instance
                    .Observe("QueryName", queryType.Name))
                {
                    // Awaiting inside both using blocks keeps the scope and the timer open until
                    // the task completes, so resolved services stay alive for the asynchronous
                    // work and the timing covers it. ExecuteAsync must return Task<T>, or the cast
                    // throws.
                    return await (Task<T>)descriptor.Method.Invoke(query, parameters.ToArray());
                }
            }
        }

        /// <summary>
        /// Any closed IAsyncQuery&lt;&gt; among the type's interfaces makes the query async.
        /// GetMethod by name throws AmbiguousMatchException if the type has more than one public
        /// instance overload with that name.
        /// </summary>
        private QueryDescriptor DescribeExecuteMethod(Type queryType)
        {
            var isAsync = queryType.GetInterfaces()
                .Where(i => i.IsGenericType)
                .Any(i => i.GetGenericTypeDefinition() == AsyncQueryType);

            MethodInfo method = null;
            if (isAsync)
            {
                method = queryType.GetMethod("ExecuteAsync", BindingFlags.Instance | BindingFlags.Public);
            }
            else
            {
                method = queryType.GetMethod("Execute", BindingFlags.Instance | BindingFlags.Public);
            }

            var parametersDescriptors = new List<ParameterDescriptor>();
            var index = 0;
            // Index follows declaration order, matching the positional argument array passed to
            // Invoke: Execute(IFoo a, IBar b) gives (IFoo, 0) and (IBar, 1).
            foreach (var param in method.GetParameters())
            {
                parametersDescriptors.Add(DescribeMethodParameter(param, index));
                index++;
            }

            var descriptor = new QueryDescriptor(method, parametersDescriptors);
            return descriptor;
        }

        /// <summary>
        /// Overrides may change the Type resolved for a parameter, but Index must stay the given
        /// position because Query writes the resolved value into that slot.
        /// </summary>
        protected virtual ParameterDescriptor DescribeMethodParameter(ParameterInfo parameterInfo, int index)
        {
            return new ParameterDescriptor(parameterInfo.ParameterType, index);
        }

        private class QueryDescriptor
        {
            public QueryDescriptor(MethodInfo method, IEnumerable<ParameterDescriptor> parametersDescriptors)
            {
                // ToList fixes the descriptors once, so each query call enumerates a stored list
                // and ParametersCount matches it.
                TypeParametersDescriptors = parametersDescriptors.ToList();
                Method = method;
                ParametersCount = TypeParametersDescriptors.Count();
            }

            public MethodInfo Method { get; protected set; }
            public int ParametersCount { get; protected set; }
            public IEnumerable<ParameterDescriptor> TypeParametersDescriptors { get; }
        }

        protected class ParameterDescriptor
        {
            public ParameterDescriptor(Type type, int index)
            {
                Type = type;
                Index = index;
            }
            public Type Type { get; protected set; }
            public int Index { get; protected set; }
        }
        /// <summary>
        /// LoggerMessage.Define builds each formatting delegate once, and IsEnabled skips the call
        /// when Trace is off. All messages use event id 0 and differ only by event name.
        /// </summary>
        private static class Log
        {
            private static readonly LogLevel _executingSyncQueryLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _executingSyncQueryMessage =
                LoggerMessage.Define(_executingSyncQueryLoggingLevel, new EventId(0, nameof(ExecutingSyncQuery)), "Executing sync query");

            public static void ExecutingSyncQuery(ILogger logger)
            {
                if (logger.IsEnabled(_executingSyncQueryLoggingLevel))
                {
                    _executingSyncQueryMessage(logger, null);
                }
            }

            private static readonly LogLevel _executingAsyncQueryLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _executingAsyncQueryMessage =
                LoggerMessage.Define(_executingAsyncQueryLoggingLevel, new EventId(0, nameof(ExecutingAsyncQuery)), "Executing async query");

            public static void ExecutingAsyncQuery(ILogger logger)
            {
                if (logger.IsEnabled(_executingAsyncQueryLoggingLevel))
                {
                    _executingAsyncQueryMessage(logger, null);
                }
            }

            private static readonly LogLevel _buildingQueryDescriptorLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _buildingQueryDescriptorMessage =
                LoggerMessage.Define(_buildingQueryDescriptorLoggingLevel, new EventId(0, nameof(BuildingQueryDescriptor)), "Building query descriptor");

            public static void BuildingQueryDescriptor(ILogger logger)
            {
                if (logger.IsEnabled(_buildingQueryDescriptorLoggingLevel))
                {
                    _buildingQueryDescriptorMessage(logger, null);
                }
            }

            private static readonly LogLevel _initializingParametersLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _initializingParametersMessage =
                LoggerMessage.Define(_initializingParametersLoggingLevel, new EventId(0, nameof(InitializingParameters)), "Initializing query parameters array");

            public static void InitializingParameters(ILogger logger)
            {
                if (logger.IsEnabled(_initializingParametersLoggingLevel))
                {
                    _initializingParametersMessage(logger, null);
                }
            }

            private static readonly LogLevel _beginningQueryLifetimeScopeLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _beginningQueryLifetimeScopeMessage =
                LoggerMessage.Define(_beginningQueryLifetimeScopeLoggingLevel, new EventId(0, nameof(BeginningQueryLifetimeScope)), "Beginning query lifetime scope");

            public static void BeginningQueryLifetimeScope(ILogger logger)
            {
                if (logger.IsEnabled(_beginningQueryLifetimeScopeLoggingLevel))
                {
                    _beginningQueryLifetimeScopeMessage(logger, null);
                }
            }

            private static readonly LogLevel _resolvingQueryParametersLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _resolvingQueryParametersMessage =
                LoggerMessage.Define(_resolvingQueryParametersLoggingLevel, new EventId(0, nameof(ResolvingQueryParameters)), "Resolving query parameters");

            public static void ResolvingQueryParameters(ILogger logger)
            {
                if (logger.IsEnabled(_resolvingQueryParametersLoggingLevel))
                {
                    _resolvingQueryParametersMessage(logger, null);
                }
            }

            private static readonly LogLevel _invokingQueryMethodLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _invokingQueryMethodMessage =
                LoggerMessage.Define(_invokingQueryMethodLoggingLevel, new EventId(0, nameof(InvokingQueryMethod)), "Invoking query method");

            public static void InvokingQueryMethod(ILogger logger)
            {
                if (logger.IsEnabled(_invokingQueryMethodLoggingLevel))
                {
                    _invokingQueryMethodMessage(logger, null);
                }
            }
        }
    }

    /// <summary>
    /// EventSource registered under SOURCE_NAME, the name listeners enable it by; QueryExecutor
    /// reports through the single static Instance.
    /// </summary>
    [System.Diagnostics.Tracing.EventSource(Name = SOURCE_NAME)]
    public sealed class QueryExecutorEventsSource : Performance.EventCounters.ExecutionTimeObserverEventsSource<string>
    {
        public const string SOURCE_NAME = "ping-query-executor";

        public static readonly QueryExecutorEventsSource Instance = new QueryExecutorEventsSource();

        public QueryExecutorEventsSource()
        {
        }
    }
}
