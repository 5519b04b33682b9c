/*
 * Limits an UpdateCollaborator display name to 250 characters, and lets null or empty names pass.
 */
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class CollaboratorDisplayNameValidator : IValidateCommand<UpdateCollaborator>
    {
        private const int DisplayNameMaxLength = 250;

        public void Validate(UpdateCollaborator command)
        {
            if (string.IsNullOrEmpty(command.DisplayName))
            {
                return;
            }
            // Length counts UTF-16 code units, so a character stored as a surrogate pair counts as
            // two.
            if (command.DisplayName.Length > DisplayNameMaxLength)
            {
                throw new InvalidObjectState($"Display name can't be longer than {DisplayNameMaxLength} characters");
            }
        }
    }
}
