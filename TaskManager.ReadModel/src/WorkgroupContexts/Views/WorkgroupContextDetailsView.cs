/*
 * Materialized view row for one workgroup context, holding its workgroup, owner, name, color and
 * usage data.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.WorkgroupContexts.Views;

public class WorkgroupContextDetailsView : IUserScopedView
{
    public string WorkgroupContextId { get; set; }
    
    public string WorkgroupId { get; set; }

    public string OwnerUserId { get; set; }

    public string Name { get; set; }

    public string Color { get; set; }

    public bool HasBeenUsed { get; set; }

    public DateTime? LastUsed { get; set; }

    /// <summary>
    /// The context id doubles as the view id, giving one row per context.
    /// </summary>
    public string ViewId => WorkgroupContextId;

    public long Version { get; set; }

    public string RelatedIssueId => null;
    
    public string RelatedUserId => null;
    
    public string RelatedProjectId => null;
    
    /// <summary>
    /// This row is linked only to its workgroup; every other Related member returns null.
    /// </summary>
    public string RelatedWorkgroupId => WorkgroupId;

    public string RelatedListName => null;
    public string RelatedInboxItemId => null;
}
