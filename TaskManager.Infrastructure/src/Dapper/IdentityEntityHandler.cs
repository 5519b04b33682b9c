/*
 * Dapper handler for IIdentityEntity that writes its Value as an ANSI string. It reads text back
 * into a private wrapper that only carries the string, and null becomes null.
 */
using System.Data;
using Dapper;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Dapper
{
    internal sealed class IdentityEntityHandler :
        SqlMapper.TypeHandler<IIdentityEntity>
    {
        public override void SetValue(IDbDataParameter parameter,
            IIdentityEntity value)
        {
            parameter.Value = value.Value;
            parameter.DbType = DbType.AnsiString;
        }

        public override IIdentityEntity Parse(object value)
        {
            if (value == null)
                return null;
            return new EntityIdentity(value.ToString());
        }

        private class EntityIdentity : IIdentityEntity
        {
            public EntityIdentity(string value)
            {
                Value = value;
            }

            public string Value { get; }
        }
    }
}
