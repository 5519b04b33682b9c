/*
 * Converts DeviceId values to and from ANSI string parameters for Dapper. A null value read from
 * the database becomes DeviceId.Unknown.
 */
using System.Data;
using Dapper;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Dapper
{
    internal sealed class DeviceIdTypeHandler :
        SqlMapper.TypeHandler<DeviceId>
    {
        public override void SetValue(IDbDataParameter parameter,
            DeviceId value)
        {
            parameter.Value = value.Value;
            parameter.DbType = DbType.AnsiString;
        }

        public override DeviceId Parse(object value)
        {
            if (value == null)
                return DeviceId.Unknown;
            return new DeviceId(value.ToString());
        }
    }
}
