/*
 * Run-count setting that wraps a Parameter with its own value and an enabled flag. SetNewValue and
 * SetNewState return new instances.
 */
using System;
using System.Collections.Generic;

using AgentModel;

namespace TaskManager.Application.Domain.Task;

public sealed class RunCountParameter : ValueObject<RunCountParameter>
{
    public RunCountParameter(Parameter parameter, object value, bool isEnabled)
    {
        Parameter = parameter;
        Value = value;
        IsEnabled = isEnabled;
    }

    public bool IsEnabled { get; }

    public object Value { get; }

    public Parameter Parameter { get; }

    public RunCountParameter SetNewValue(object newValue)
    {
        // Only an enabled instance accepts a new value; otherwise InvalidOperationException is
        // thrown.
        if (IsEnabled)
        {
            return new RunCountParameter(
                Parameter.WithNewValue(newValue), newValue, IsEnabled);
        }

        throw new InvalidOperationException();
    }

    public RunCountParameter SetNewState(bool isEnable)
    {
        // Enabling takes the value from the wrapped Parameter. Disabling sets Value to 0 but
        // leaves the Parameter's own value untouched.
        return new RunCountParameter(Parameter,
                                     isEnable ? Parameter.Value : 0,
                                     isEnable);
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return IsEnabled;
        yield return Value;
        yield return Parameter;
    }
}
