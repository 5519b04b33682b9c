/*
 * Maps a CLR type to the DbType used for it in SQL parameters. Each answer, including null, is
 * cached in a thread-safe dictionary.
 */
using System.Collections.Concurrent;
using System.Data;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Sql;

internal static class DbTypesMap
{
    private static readonly ConcurrentDictionary<Type, DbType?> TypesMap = new ConcurrentDictionary<Type, DbType?>();

    public static DbType? GetDbType(Type clrType)
    {
        if (TypesMap.TryGetValue(clrType, out var dbType))
            return dbType;

        dbType = FindDbType(clrType);
        // If two threads miss at once, both compute the same result from FindDbType, and TryAdd
        // keeps whichever lands first.
        TypesMap.TryAdd(clrType, dbType);

        return dbType;
    }

    private static DbType? FindDbType(Type clrType)
    {
        // Any closed Id<T>, such as Id<User>, maps to AnsiString; every other type, such as
        // string, gets null.
        if (clrType.IsGenericType && clrType.GetGenericTypeDefinition() == typeof(Id<>)) return DbType.AnsiString;

        return null;
    }
}
