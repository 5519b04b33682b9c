/*
 * Migrates the schema using the given application info.
 */
namespace TaskManager.Client.Api.Migration
{
    public interface IMigrateSchema
    {
        void Migrate(ApplicationInfo applicationInfo);
    }
}
