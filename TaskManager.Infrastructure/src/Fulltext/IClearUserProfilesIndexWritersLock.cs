/*
 * Exposes one synchronous, parameterless ClearLocks call that returns nothing.
 */
namespace TaskManager.Infrastructure.Fulltext;

public interface IClearUserProfilesIndexWritersLock
{
    void ClearLocks();
}
