/*
 * Request body for bulk dismissal, carrying the inbox item ids to dismiss.
 */
namespace TaskManager.Client.Api.Inbox.Models
{
    public class DismissNotificationsModel
    {
        public string[] Ids { get; set; }
    }
}
