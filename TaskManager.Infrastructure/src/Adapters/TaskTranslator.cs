/*
 * Builds TaskData from a parsed Component. Three channels are located by their numeric Id, each
 * channel's type name is resolved to a CLR type with default, minimum and maximum strings, and
 * values set on the channel itself override those from the type. Type names come either from four
 * built-in names or from the component's InternalTypes, which can build on one another. The
 * maximum program count comes from the first connector. Every missing or unparsable piece throws
 * InvalidOperationException instead of returning partial data.
 */
using System.Collections.Immutable;
using System.Linq;
using FunctionalProgramming;
using TargetParser;
using TaskManager.Application.BoundaryObjects;

namespace TaskManager.Infrastructure.Adapters;

public static class TaskTranslator
{
    /// <summary>
    /// Channel Ids, parsed as integers, that carry each task parameter.
    /// </summary>
    private const int PriorityParameterIndex = 1;
    private const int PeriodParameterIndex   = 0;
    private const int RunCountParameterIndex = 2;

    /// <summary>
    /// The four built-in type names, matched case-insensitively like the other tables; a name must
    /// be present in all four tables for ResolveTypeInfo to succeed.
    /// </summary>
    private static readonly Dictionary<string, Type> StandardTypes = new(StringComparer.OrdinalIgnoreCase)
                                                               {
                                                                   ["BOOL"]  = typeof(bool),
                                                                   ["BYTE"]  = typeof(byte),
                                                                   ["WORD"]  = typeof(ushort),
                                                                   ["DWORD"] = typeof(uint)
                                                               };

    /// <summary>
    /// Values are stored as strings; bool ToString yields "False" or "True".
    /// </summary>
    private static readonly Dictionary<string, string> StandardTypeDefaults = new(StringComparer.OrdinalIgnoreCase)
                                                                        {
                                                                            ["BOOL"]  = (false).ToString(),
                                                                            ["BYTE"]  = ((byte)0).ToString(),
                                                                            ["WORD"]  = ((ushort)0).ToString(),
                                                                            ["DWORD"] = ((uint)0).ToString()
                                                                        };

    private static readonly Dictionary<string, string> StandardTypeMaxValues = new(StringComparer.OrdinalIgnoreCase)
                                                                         {
                                                                             ["BOOL"]  = (true).ToString(),
                                                                             ["BYTE"]  = ((byte)byte.MaxValue).ToString(),
                                                                             ["WORD"]  = ((ushort)ushort.MaxValue).ToString(),
                                                                             ["DWORD"] = ((uint)uint.MaxValue).ToString()
                                                                         };

    private static readonly Dictionary<string, string> StandardTypeMinValues = new(StringComparer.OrdinalIgnoreCase)
                                                                         {
                                                                             ["BOOL"]  = (false).ToString(),
                                                                             ["BYTE"]  = ((byte)0).ToString(),
                                                                             ["WORD"]  = ((ushort)0).ToString(),
                                                                             ["DWORD"] = ((uint)0).ToString()
                                                                         };

    /// <summary>
    /// Each parameter is found, typed and built separately, so a missing channel or an unknown type
    /// for any of the three aborts the whole translation.
    /// </summary>
    internal static TaskData From(Component component, string componentName, Guid componentUId, string componentPath)
    {
        var priorityData  = GetChannelData(PriorityParameterIndex, component);
        var periodData    = GetChannelData(PeriodParameterIndex, component);
        var runCountData  = GetChannelData(RunCountParameterIndex, component);

        var priorityTypeInfo = ResolveTypeInfo(priorityData.channel.Type, component);
        var periodTypeInfo   = ResolveTypeInfo(periodData.channel.Type, component);
        var runCountTypeInfo = ResolveTypeInfo(runCountData.channel.Type, component);

        return new TaskData
               {
                   ComponentUId     = componentUId,
                   ComponentPath    = componentPath,
                   Name             = componentName,
                   Priority = CreateTaskParameterData(priorityData, priorityTypeInfo),
                   Period   = CreateTaskParameterData(periodData, periodTypeInfo),
                   RunCount = CreateTaskParameterData(runCountData, runCountTypeInfo),
                   MaxProgramsCount = ParseNullable(component.Connectors.FirstOrDefault()?.CalculationStrategy?.MaxCount,
                                                    Properties.Resources.MaxProgramsCountNotFound)
               };
    }

    private static (Channel channel, int indexParameter) GetChannelData(int parameterIndex, Component component)
    {
        // Walks channels of all IO configs in order and returns the first whose Id parses to
        // parameterIndex; a non-integer Id met before that match throws without a message.
        foreach (var channel in from ioConfig in component.InputOutputConfigs from channel in ioConfig.Channels select channel)
        {
            if (!int.TryParse(channel.Id, out var index))
            {
                throw new InvalidOperationException();
            }

            if (index == parameterIndex)
            {
                return (channel, index);
            }
        }

        throw new InvalidOperationException(Properties.Resources.ChannelDataNotFound);
    }

    /// <summary>
    /// Built-in names resolve directly. Otherwise a component internal type is looked up by name
    /// and its own Type resolved recursively, with its DefaultValue, Min and Max overriding the
    /// base. For example an internal type with Type "BYTE" and only Max "10" set gives (byte, "0",
    /// "0", "10").
    /// </summary>
    private static (Type taskParameterType, string defaultValue, string minValue, string maxValue) ResolveTypeInfo(
        string typeName, Component component)
    {
        if (StandardTypes.TryGetValue(typeName, out var standardType))
        {
            return (standardType,
                    StandardTypeDefaults[typeName],
                    StandardTypeMinValues[typeName],
                    StandardTypeMaxValues[typeName]);
        }

        // InternalTypes may be null, in which case the name falls through to the TypeNotFound
        // error.
        if (component.InternalTypes?.FirstOrDefault(it => string.Equals(it.TypeName, typeName, StringComparison.OrdinalIgnoreCase)) is { } internalType)
        {
            var baseTypeInfo = ResolveTypeInfo(internalType.Type, component);
            return (baseTypeInfo.taskParameterType,
                    internalType.DefaultValue ?? baseTypeInfo.defaultValue,
                    internalType.Min          ?? baseTypeInfo.minValue,
                    internalType.Max          ?? baseTypeInfo.maxValue);
        }

        throw new InvalidOperationException(string.Format(Properties.Resources.TypeNotFound, typeName));
    }
    
    /// <summary>
    /// Channel values win over type values: a channel with MinValue "1" and no other limits, on a
    /// BYTE type, yields default "0", min "1", max "255".
    /// </summary>
    private static TaskParameterData CreateTaskParameterData((Channel channel, int indexParameter) channelInfo,
                                                             (Type taskParameterType, string defaultValue, string minValue, string maxValue) typeInfo) =>
        new(typeInfo.taskParameterType,
            channelInfo.channel.DefaultValue ?? typeInfo.defaultValue,
            channelInfo.channel.MinValue     ?? typeInfo.minValue,
            channelInfo.channel.MaxValue     ?? typeInfo.maxValue,
            channelInfo.indexParameter);

    /// <summary>
    /// Null, empty and non-integer strings all throw with the given message; "8" yields 8.
    /// </summary>
    private static int ParseNullable(string? value, string errorMessage) => 
        string.IsNullOrEmpty(value) || !int.TryParse(value, out var result) ? throw new InvalidOperationException(errorMessage) : result;
}
