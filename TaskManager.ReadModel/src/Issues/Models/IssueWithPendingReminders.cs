/*
 * Pairs an issue and its owner with the date its pending reminder is due.
 */
namespace TaskManager.ReadModel.Issues.Models;

    public class IssueWithPendingReminders
    {
        public string IssueId { get; set; }

        public string OwnerUserId { get; set; }

        public DateTime ReminderDate { get; set; }
    }
