/*
 * Base for connection factories serving both queries and commands: subclasses choose the profile
 * in Create(), and Create(profile) returns an unopened SqliteConnection on that profile's
 * connection string.
 */
using Autofac;
using Microsoft.Data.Sqlite;
using System.Data;
using TaskManager.Application;
using TaskManager.Common.DataAccess;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Local.Api.Infrastructure.DataAccess
{
    internal abstract class UserDbConnectionFactory : IDbConnectionFactory, ICreateCommandsDbConnection
    {
        public abstract IDbConnection Create();

        protected IDbConnection Create(UserProfile profile)
        {
            return new SqliteConnection(profile.ConnectionString);
        }
    }
}
