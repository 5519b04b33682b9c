/*
 * Contract that derives a short name string from a display name.
 */
namespace TaskManager.Domain;

public interface IBuildShortName
{
    public string Build(string displayName);
}
