/*
 * Asynchronous contract that receives the outcome of a finished external authentication as an
 * ExternalAuthResult.
 */
using System.Threading.Tasks;
using TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications;

namespace TaskManager.Client.Api.Accounts
{
    public interface INotifyAboutCompletedExternalLogin
    {
        Task ExternalAuthFinished(ExternalAuthResult result);
    }
}
