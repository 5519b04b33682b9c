/*
 * Holds one page of collaborator search results, with its page index and overall item count.
 */
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Collaborators;

public class CollaboratorsSearchResult
{
    public IEnumerable<CollaboratorData> Results { get; set; }
    public int PageIndex { get; set; }
    public int TotalItems { get; set; }
}
