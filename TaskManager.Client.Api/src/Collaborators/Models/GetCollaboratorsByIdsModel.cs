/*
 * Carries an array of typed collaborator ids to look up.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Client.Api.Collaborators.Models;

public class GetCollaboratorsByIdsModel
{
    public Id<Collaborator>[] Ids { get; set; }
}
