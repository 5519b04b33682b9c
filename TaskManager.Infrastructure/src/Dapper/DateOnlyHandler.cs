/*
 * Maps DateOnly to a SQL date parameter as midnight of that day, and reads DateTime values back as
 * DateOnly.
 */
using Dapper;

namespace TaskManager.Infrastructure.Dapper;

using System;
using System.Data;

internal sealed class DateOnlyHandler : SqlMapper.TypeHandler<DateOnly>
{
    public override void SetValue(IDbDataParameter parameter, DateOnly value)
    {
        parameter.Value = value.ToDateTime(new TimeOnly(0, 0));
        parameter.DbType = DbType.Date;
    }

    public override DateOnly Parse(object? value)
    {
        // A null database value becomes DateOnly.MinValue instead of an error.
        if (value == null) return DateOnly.MinValue;
        return DateOnly.FromDateTime((DateTime)value);
    }
}
