/*
 * Data carrier for a user's current issue management mode and any pending switch to another mode.
 */
namespace TaskManager.ReadModel.IssuesManagementModes.Dto
{
    public class IssuesManagementModeDto
    {
        public string CurrentManagementMode { get; set; }
        public bool IsManagementModeChangePending { get; set; }
        public string PendingManagementMode { get; set; }
    }
}
