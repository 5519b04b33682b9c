/*
 * Immutable task parameter that holds a value together with its bounds, default, mapped type and
 * channel id. Changes produce new instances through WithNewValue, which copies every other field.
 */
using System;
using System.Collections.Generic;

using AgentModel;

namespace TaskManager.Application.Domain.Task;

public class Parameter : ValueObject<Parameter>
{
    internal Parameter(
        object min,
        object max,
        object value,
        Type mappedType,
        object defaultValue,
        int channelId)
    {
        Min = min;
        Max = max;
        Value = value;
        MappedType = mappedType;
        DefaultValue = defaultValue;
        ChannelId = channelId;
    }

    public object Value { get; }

    public Type MappedType { get; }

    public object Min { get; }

    public object Max { get; }

    public object DefaultValue { get; }

    public int ChannelId { get; }

    internal Parameter WithNewValue(object value)
    {
        // Only Value changes: Min, Max, DefaultValue, MappedType and ChannelId carry over
        // unchanged. No bounds check against Min or Max happens here.
        return new Parameter(Min, Max, value, MappedType, DefaultValue, ChannelId);
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Value;
        yield return Min;
        yield return Max;
        yield return DefaultValue;
        yield return MappedType;
        yield return ChannelId;
    }
}
