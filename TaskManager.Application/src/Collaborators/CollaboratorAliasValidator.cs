/*
 * Checks an UpdateCollaborator alias: it may be blank only when a display name is present, and
 * otherwise it must be non-null and contain no whitespace.
 */
using System.Text.RegularExpressions;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class CollaboratorAliasValidator : IValidateCommand<UpdateCollaborator>
    {
        private static readonly Regex WhitespaceRegex = new("\\s");

        public void Validate(UpdateCollaborator command)
        {
            if (string.IsNullOrWhiteSpace(command.Alias) && 
                !string.IsNullOrWhiteSpace(command.DisplayName))
            {
                // Alias is optional field, so can be empty/null
                return;
            }
            // Reached with a blank alias only when the display name is also blank. An empty alias
            // is not null and has no whitespace, so "" passes, while " " throws below.
            if (command.Alias == null)
            {
                throw new InvalidObjectState("Alias is required when no display name is given");
            }
            if (WhitespaceRegex.IsMatch(command.Alias))
            {
                throw new InvalidObjectState("Alias is not allowed to contain any white-space character");
            }
        }
    }
}
