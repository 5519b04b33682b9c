/*
 * Declares an asynchronous, argument-free notification that application errors occurred.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.PushNotifications.ApplicationErrorsNotifications;

public interface IApplicationErrorNotification
{
    Task ErrorsOccurred();
}
