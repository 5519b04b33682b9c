/*
 * Reminder data for one owner: when to remind, optional activation and deactivation times, and
 * creation time; values are set only through a constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public class Reminder
{
    public Id<User> OwnerUserId { get; protected set; }
    public DateTime ReminderDate { get; protected set; }
    public DateTime? ActivatedAt { get; protected set; }
    public DateTime? DeactivatedAt { get; protected set; }

    public DateTime CreatedAt { get; protected set; }

    protected Reminder()
    {
    }

    /// <summary>
    /// Stores each argument as given; activationDate and deactivationDate become ActivatedAt and
    /// DeactivatedAt, and no relation between the dates is checked.
    /// </summary>
    public Reminder(
        Id<User> ownerUserId,
        DateTime reminderDate,
        DateTime? activationDate,
        DateTime? deactivationDate,
        DateTime createdAt
    )
    {
        ReminderDate = reminderDate;
        OwnerUserId = ownerUserId;
        ActivatedAt = activationDate;
        DeactivatedAt = deactivationDate;
        CreatedAt = createdAt;
    }
}
