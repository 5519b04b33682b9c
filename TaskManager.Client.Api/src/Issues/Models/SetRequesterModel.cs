/*
 * Request body naming the new requester as an optional collaborator.
 */
namespace TaskManager.Client.Api.Issues.Models;

public class SetRequesterModel
{
    public CollaboratorModel? NewRequester { get; set; }
}
