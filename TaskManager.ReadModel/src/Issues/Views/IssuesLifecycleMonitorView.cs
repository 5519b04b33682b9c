/*
 * Tracks where one issue is in its lifecycle: its list, due date, deletion flag, current stage and
 * when that stage was entered, and the dates of the last check and the next planned stage change.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Issues.Views;

public class IssuesLifecycleMonitorView : IUserScopedView
{
    #region Constructors

    public IssuesLifecycleMonitorView() { }

    #endregion

    #region IUserScopedView

    public string IssueId { get; set; }
    public bool IsDeleted { get; set; }
    public string? CurrentList { get; set; }
    public DateTime? DueDate { get; set; }
    /// <summary>
    /// If left unset, this holds the enum's zero value.
    /// </summary>
    public IssueLifecycleStage LifecycleStage { get; set; }
    public DateTime? MovedToCurrentStageAt { get; set; }
    public DateTime? LastCheckDate { get; set; }
    public DateTime? NextStageTransitionDate { get; set; }
    /// <summary>
    /// Keyed by IssueId, so there is one record per issue.
    /// </summary>
    public string ViewId => IssueId;
    public long Version { get; set; }
    public string RelatedIssueId { get => IssueId;}
    public string? RelatedUserId { get; }
    public string? RelatedProjectId { get; }
    public string? RelatedWorkgroupId { get; }
    public string? RelatedListName { get; }
    public string? RelatedInboxItemId { get; }
    public string? OwnerUserId { get; set; }

    #endregion
}
