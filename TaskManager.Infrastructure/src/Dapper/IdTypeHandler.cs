/*
 * Generic Dapper handler that writes Id<T> as its ToString text in an ANSI string parameter. It
 * reads values back through the string constructor, and null becomes Id<T>.Unknown.
 */
using System.Data;
using Dapper;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Dapper
{
    internal sealed class IdTypeHandler<T> :
        SqlMapper.TypeHandler<Id<T>> where T : IEntity
    {
        public override void SetValue(IDbDataParameter parameter,
            Id<T> value)
        {
            parameter.Value = value.ToString();
            parameter.DbType = DbType.AnsiString;
        }

        public override Id<T> Parse(object value)
        {
            if (value == null)
                return Id<T>.Unknown;
            return new Id<T>(value.ToString());
        }
    }
}
