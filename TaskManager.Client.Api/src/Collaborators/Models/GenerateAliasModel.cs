/*
 * Carries the display name from which an alias is requested.
 */
namespace TaskManager.Client.Api.Collaborators.Models;

public class GenerateAliasModel
{
    public string DisplayName { get; set; }
}
