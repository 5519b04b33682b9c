/*
 * Declares an asynchronous notification delivering the ExternalAuthResult when external
 * authentication finishes.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications;

public interface IExternalAuthNotifications
{
    Task ExternalAuthFinished(ExternalAuthResult result);
}
