/*
 * Converts commands to and from JSON with Newtonsoft.Json, writing type names so that a stored
 * command can be rebuilt as its concrete class. On the way back in, a binder rejects any type name
 * outside an allow-list, and a resolver lets properties with non-public setters be filled. After
 * parsing, Deserialize overwrites the command's bookkeeping properties with values from the caller
 * rather than from the JSON. Reflection handles for those properties are looked up once in static
 * fields. The setter for RemoveDuringReversal is compiled once per command type and kept in a
 * thread-safe cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Commands
{
    public class CommandsSerializer : ISerializeCommand, IDeserializeCommand
    {
        /// <summary>
        /// Contract resolver that tries the converter registry before default resolution and
        /// exposes both public and non-public instance properties.
        /// </summary>
        private class PrivateResolver : DefaultContractResolver
        {
            private readonly IJsonConvertersRegistry _jsonConvertersRegistry;

            public PrivateResolver(IJsonConvertersRegistry jsonConvertersRegistry)
            {
                _jsonConvertersRegistry = jsonConvertersRegistry;
            }

            /// <summary>
            /// If there is no registry, or the registry returns null for this type, the standard
            /// Newtonsoft lookup decides the converter.
            /// </summary>
            protected override JsonConverter ResolveContractConverter(Type objectType)
            {
                JsonConverter converter = null;

                if (_jsonConvertersRegistry != null)
                {
                    converter = _jsonConvertersRegistry.ResolveContractConverter(objectType);
                }

                if (converter == null)
                {
                    converter = base.ResolveContractConverter(objectType);
                }

                return converter;
            }

            /// <summary>
            /// Builds the contract only from public and non-public instance properties, so fields
            /// are never part of a command's JSON.
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return type.GetProperties(
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Select(p => CreateProperty(p, memberSerialization)).ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var prop = base.CreateProperty(member, memberSerialization);

                // A property whose setter is private or protected is made writable so the JSON
                // value can be assigned to it. A getter-only property with no setter at all stays
                // read-only.
                if (!prop.Writable)
                {
                    var property = member as PropertyInfo;
                    var hasPrivateSetter = (property?.GetSetMethod(true)) != null;

                    if (hasPrivateSetter)
                    {
                        prop.Writable = true;
                    }
                }

                return prop;
            }
        }

        /// <summary>
        /// Consulted for every "$type" name during deserialization. The name is first resolved
        /// normally, and the resolved type is then rejected with a JsonSerializationException
        /// unless it is allowed.
        /// </summary>
        private class CommandTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);

                if (!IsAllowed(type))
                {
                    throw new JsonSerializationException($"Type '{typeName}' is not allowed.");
                }

                return type;
            }

            /// <summary>
            /// Arrays are checked by element type, and closed generics by their definition and by
            /// every type argument. For example, List&lt;Issue&gt; passes, because
            /// System.Collections.Generic and TaskManager.Domain.Issues are both allowed.
            /// Nullable&lt;int&gt; passes through the Nullable&lt;&gt; definition and the primitive
            /// argument. The ordinal "TaskManager." prefix check means a namespace such as
            /// "TaskManagerX" does not match.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
                }

                // A type with no namespace gets an empty string here, so it can pass only through
                // the primitive, enum or explicitly listed type checks.
                var ns = type.Namespace ?? string.Empty;

                return type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
                    || type == typeof(Guid) || type == typeof(Nullable<>)
                    || ns == "TaskManager" || ns.StartsWith("TaskManager.", StringComparison.Ordinal)
                    || ns == "System.Collections.Generic" || ns == "System.Collections.ObjectModel";
            }
        }

        /// <summary>
        /// No-op setter used for command types without a public RemoveDuringReversal property, so
        /// the flag passed to Deserialize is dropped for them.
        /// </summary>
        private static readonly Action<ICommand, bool> RemoveDuringReversalSetter = (command, removeDuringReversal) => { };

        /// <summary>
        /// These handles belong to the base Command type, and SetCommand applies them to every
        /// deserialized command. Every deserialized command must therefore derive from Command.
        /// </summary>
        private static readonly PropertyInfo IdPropertyInfo = typeof(Command).GetProperty(nameof(Command.CommandId));
        private static readonly PropertyInfo CommandEventsPropertyInfo = typeof(Command).GetProperty(nameof(Command.ProducedEvents));
        private static readonly PropertyInfo GroupIdPropertyInfo = typeof(Command).GetProperty(nameof(Command.GroupId));

        /// <summary>
        /// GetSetMethod(true) also returns private and protected setters, so these properties can
        /// be assigned even when they are not publicly settable.
        /// </summary>
        private static readonly MethodInfo CommandAttemptIdSetterMethod = typeof(Command).GetProperty(nameof(Command.AttemptId))?.GetSetMethod(true);
        private static readonly MethodInfo CommandSourceIdSetterMethod = typeof(Command).GetProperty(nameof(Command.SourceId))?.GetSetMethod(true);
        private static readonly MethodInfo CommandSourceDeviceIdSetterMethod = typeof(Command).GetProperty(nameof(Command.SourceDeviceId))?.GetSetMethod(true);

        /// <summary>
        /// Keyed by the concrete command type. Each entry holds either that type's compiled setter
        /// or the shared no-op.
        /// </summary>
        private static ConcurrentDictionary<Type, Action<ICommand, bool>> _removeDuringReversalSetters = new ConcurrentDictionary<Type, Action<ICommand, bool>>();

        private readonly JsonSerializerSettings _settings;

        public CommandsSerializer()
        {
            // TypeNameHandling.All writes a "$type" name for every object, and the binder is what
            // limits which of those names can be created. AllowNonPublicDefaultConstructor lets
            // commands that have only a private parameterless constructor be created.
            _settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                SerializationBinder = new CommandTypesBinder(),
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ContractResolver = (IContractResolver)new PrivateResolver(new Events.IdJsonConvertersRegistry())
            };
            _settings.Converters.Add(new Events.EntityKeyedDictionaryConverter<Issue, int>());
            _settings.Converters.Add(new Events.EntityKeyedDictionaryConverter<Issue, string>());
            _settings.Converters.Add(new Events.EntityKeyedDictionaryConverter<User, string>());

            foreach (var converter in Events.EventsJsonConverters.JsonConverters)
            {
                _settings.Converters.Add(converter);
            }
        }

        /// <summary>
        /// The output carries "$type" names, which Deserialize needs to recreate the concrete
        /// command class.
        /// </summary>
        public string Serialize(ICommand domainEvent)
        {
            return JsonConvert.SerializeObject(domainEvent, _settings);
        }

        /// <summary>
        /// Only the command's own payload comes from data. The other arguments then replace id,
        /// produced events, group, attempt, source, device and reversal flag. The cast throws
        /// InvalidCastException if the JSON root is not a command.
        /// </summary>
        public ICommand Deserialize(string data, long id, int attemptId, string sourceId, DeviceId sourceDeviceId, CommandGroupId groupId,
            bool removeDuringReversal, IReadOnlyCollection<CommandEventsStream> commandEvents)
        {
            var deserializedCommand = (ICommand) JsonConvert.DeserializeObject(data, _settings);

            return SetCommand(deserializedCommand, id, attemptId, sourceId, sourceDeviceId, groupId, removeDuringReversal, commandEvents);
        }

        private static ICommand SetCommand(ICommand command, long id, int attemptId, string sourceId, DeviceId sourceDeviceId,
            CommandGroupId groupId, bool removeDuringReversal, IEnumerable<CommandEventsStream> commandEvents)
        {
            IdPropertyInfo.SetValue(command, id);
            CommandEventsPropertyInfo.SetValue(command, commandEvents);
            GroupIdPropertyInfo.SetValue(command, groupId);
            CommandAttemptIdSetterMethod.Invoke(command, new object[]{attemptId});
            CommandSourceIdSetterMethod.Invoke(command, new object[]{sourceId});
            CommandSourceDeviceIdSetterMethod.Invoke(command, new object[]{sourceDeviceId});

            // The lookup uses the runtime type, so each concrete command class compiles its own
            // setter on first use and reuses it afterwards.
            var removeDuringReversalSetter = GetRemoveDuringReversalSetter(command.GetType());
            removeDuringReversalSetter(command, removeDuringReversal);

            return command;
        }

        private static Action<ICommand, bool> GetRemoveDuringReversalSetter(Type commandType)
        {
            return _removeDuringReversalSetters.GetOrAdd(commandType, t =>
            {
                var removeDuringReversal = t.GetProperty(nameof(ICommand.RemoveDuringReversal));

                if (removeDuringReversal == null)
                {
                    return RemoveDuringReversalSetter;
                }

                // Builds (instance, argument) => ((ConcreteType)instance).RemoveDuringReversal =
                // argument through the setter, including a non-public one. The compiled delegate
                // avoids reflection on every later deserialization.
                var instanceParam = Expression.Parameter(typeof(ICommand), "instance");
                var argumentParam = Expression.Parameter(typeof(bool), "argument");
                var setMethodInfo = removeDuringReversal.GetSetMethod(nonPublic: true);

                var lambdaExpression = Expression.Lambda<Action<ICommand, bool>>(
                    Expression.Call(Expression.Convert(instanceParam, commandType), setMethodInfo, argumentParam),
                    instanceParam, argumentParam);

                var setter = lambdaExpression.Compile();

                return setter;
            });
        }
    }
}
