/*
 * Request body holding the source path of an avatar to upload.
 */
namespace TaskManager.Client.Api.Users.Models;

public class UploadAvatarModel
{
    public string SourcePath { get; set; } = default!;
}
