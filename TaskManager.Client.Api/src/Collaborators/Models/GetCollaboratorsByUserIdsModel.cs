/*
 * Carries an array of typed user ids to find collaborators for.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Collaborators.Models
{
    public class GetCollaboratorsByUserIdsModel
    {
        public Id<User>[] UserIds { get; set; }
    }
}
