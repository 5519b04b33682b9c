/*
 * Carries raw long ids to exclude, plus a maximum item count.
 */
namespace TaskManager.Client.Api.Collaborators.Models
{
    public class GetCollaboratorsExceptIdsModel
    {
        public long[] Ids { get; set; }
        public int MaxItemsCount { get; set; }
    }
}
