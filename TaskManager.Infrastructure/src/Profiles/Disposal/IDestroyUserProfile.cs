/*
 * Declares asynchronous destruction of a given UserProfile, returning a Task to await.
 */
using System.Threading.Tasks;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Profiles.Disposal;

public interface IDestroyUserProfile
{
    Task Destroy(UserProfile profile);
}
