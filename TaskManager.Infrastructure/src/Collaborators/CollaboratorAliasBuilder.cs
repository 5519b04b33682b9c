/*
 * Turns a display name into a PascalCase alias by lower-casing it, splitting it on spaces and
 * joining the words with each first letter upper-cased.
 */
using System.Text;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Infrastructure.Collaborators;

public class CollaboratorAliasBuilder : IBuildCollaboratorAlias
{
    public string FromDisplayName(string displayName)
    {
        if (displayName is null)
        {
            throw new ArgumentNullException(nameof(displayName));
        }

        if (displayName is "")
        {
            throw new ArgumentException("displayName cannot be empty", nameof(displayName));
        }

        var parts = displayName.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);

        var alias = new StringBuilder();

        foreach (var part in parts)
        {
            // For "ada  LOVELACE" the parts are "ada" and "lovelace", giving "AdaLovelace"; only
            // spaces split words, and a name of nothing but spaces yields an empty alias.
            alias.Append((part[0] + "").ToUpper() + part.Substring(1));
        }

        return alias.ToString();
    }
}
