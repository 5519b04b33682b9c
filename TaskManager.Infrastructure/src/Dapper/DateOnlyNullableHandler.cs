/*
 * Nullable counterpart of the DateOnly mapping: null stays null in both directions, and other
 * values travel as midnight DateTime with a date type.
 */
using Dapper;

namespace TaskManager.Infrastructure.Dapper;

using System;
using System.Data;

internal sealed class DateOnlyNullableHandler : SqlMapper.TypeHandler<DateOnly?>
{
    public override void SetValue(IDbDataParameter parameter, DateOnly? value)
    {
        parameter.Value = value?.ToDateTime(new TimeOnly(0, 0));
        parameter.DbType = DbType.Date;
    }

    public override DateOnly? Parse(object? value)
    {
        if (value == null) return null;
        return DateOnly.FromDateTime((DateTime)value);
    }
}
