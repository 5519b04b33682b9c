/*
 * Issue management modes. Advanced is listed first, so it is the zero default.
 */
namespace TaskManager.Domain.IssuesManagementModes;

public enum ManagementMode
{
    Advanced,

    Simple,
}
