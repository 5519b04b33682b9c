/*
 * Carries the language to use for an invitation request.
 */
namespace TaskManager.Client.Api.Collaborators.Models
{
    public class InviteModel
    {
        public string Language { get; set; }
    }
}
