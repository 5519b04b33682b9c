/*
 * Request body for a workgroup avatar upload: the source file path.
 */
namespace TaskManager.Local.Api.Workgroups.Model;

public class UploadWorkgroupAvatarModel
{
    public string SourcePath { get; set; }
}
