/*
 * Issue management modes. Advanced is first, so it is the default value 0.
 */
namespace TaskManager.ReadModel.IssuesManagementModes;

public enum ManagementMode
{
    Advanced,
    Simple
}
