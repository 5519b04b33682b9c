/*
 * Dapper handler that writes UserAlias as its ToString text. Reading relies on UserAlias.Parse
 * accepting that same text, and null becomes null.
 */
using System.Data;
using Dapper;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Dapper
{
    public class UserAliasTypeHandler : SqlMapper.TypeHandler<UserAlias>
    {
        public override void SetValue(IDbDataParameter parameter,
            UserAlias value)
        {
            parameter.Value = value.ToString();
            parameter.DbType = DbType.AnsiString;
        }

        public override UserAlias Parse(object value)
        {
            if (value == null)
                return null;
            return UserAlias.Parse(value.ToString());
        }
    }
}
