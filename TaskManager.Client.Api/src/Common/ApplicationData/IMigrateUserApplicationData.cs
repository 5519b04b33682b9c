/*
 * Migrates one user profile's application data, given the root Autofac lifetime scope and
 * application info.
 */
using Autofac;
using TaskManager.Application;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    public interface IMigrateUserApplicationData
    {
        void Migrate(ILifetimeScope rootLifetimeScope, UserProfile profile, Migration.ApplicationInfo applicationInfo);
    }
}
