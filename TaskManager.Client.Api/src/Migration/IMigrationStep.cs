/*
 * One migration step, run with the given application info.
 */
namespace TaskManager.Client.Api.Migration
{
    public interface IMigrationStep
    {
        void Migrate(ApplicationInfo applicationInfo);
    }
}
