/*
 * Declares an asynchronous notification carrying a ConvertedCollaboratorNotification summary for a
 * converted collaborator.
 */
using System.Threading.Tasks;
using TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications.Models;

namespace TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications
{
    public interface ICollaboratorConvertedNotifications
    {
        Task CollaboratorConverted(ConvertedCollaboratorNotification summary);
    }
}
