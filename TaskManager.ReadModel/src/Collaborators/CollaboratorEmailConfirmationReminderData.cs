/*
 * Holds one flag telling whether the email confirmation reminder was dismissed.
 */
namespace TaskManager.ReadModel.Collaborators;

public class CollaboratorEmailConfirmationReminderData
{
    public bool IsDismissed { get; set; }
}
