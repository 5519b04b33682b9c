/*
 * Turns an attachment into a local temp-file path. The attachment is downloaded into the profile's
 * attachments store, under its numeric id, when that file is absent, and then copied into the temp
 * files store unless a temp copy for that id and name already exists. GetAttachmentFileOpenPath
 * drives this chain, and SaveAttachmentFile reuses it before copying the temp file to a
 * destination the caller chooses. A file that is already present is not refreshed in either step.
 */
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Common.Attachments;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class LocalFilesystemAttachmentsProxy : IAttachmentsProxy
{
    private readonly UserProfile _userProfile;

    private readonly IAttachmentsService _attachmentsService;

    public LocalFilesystemAttachmentsProxy(UserProfile userProfile, IAttachmentsService attachmentsService)
    {
        _userProfile = userProfile;
        _attachmentsService = attachmentsService;
    }

    public async Task<string> GetAttachmentFileOpenPath(string issueCreatorId, string issueId, long attachmentId, string attachmentName, CancellationToken cancellationToken = default)
    {
        var attachmentsStore = _userProfile.GetAttachmentsStore();
        // Awaiting here makes sure the downloaded file exists in the store before the temp copy is
        // made from it.
        var attachmentPath = await GetAttachmentPath(attachmentId, issueCreatorId, issueId, attachmentsStore, cancellationToken);

        return GetTempFilePath(attachmentId.ToString(), attachmentName, attachmentsStore.TempFilesStore, attachmentPath);
    }

    public async Task SaveAttachmentFile(string issueCreatorId, string issueId, long attachmentId, string attachmentName, string destinationPath, CancellationToken cancellationToken = default)
    {
        // The destination copy is made from the temp file, not the stored original, so saving also
        // creates the temp copy if it was missing.
        var sourcePath = await GetAttachmentFileOpenPath(issueCreatorId, issueId, attachmentId, attachmentName, cancellationToken);

        // Checked only after the download and temp copy finish, and the copy below is synchronous,
        // so a cancellation that arrives during that copy is not observed.
        cancellationToken.ThrowIfCancellationRequested();

        MakeFileCopy(sourcePath, destinationPath);
    }

    public Task<string> GetStorageUrl(string issueCreatorId, string issueId, long attachmentId, string attachmentName)
    {
        throw new NotSupportedException();
    }

    private async Task<string> GetAttachmentPath(long attachmentId, string issueCreatorId, string issueId, IAttachmentsStore attachmentsStore, CancellationToken cancellationToken)
    {
        var attachmentFileName = GetAttachmentFileName(attachmentId);
        var attachmentPath = attachmentsStore.GetFullPath(attachmentFileName);

        await DownloadAttachmentIfNeeded(attachmentFileName, attachmentId, issueCreatorId, issueId, attachmentPath, attachmentsStore, cancellationToken);

        return attachmentPath;
    }

    /// <summary>
    /// The stored file is named by the id alone, so attachment 42 is kept as "42" and the
    /// attachment name plays no part in the download check.
    /// </summary>
    private string GetAttachmentFileName(long attachmentId)
        => attachmentId.ToString();

    private async Task DownloadAttachmentIfNeeded(
        string attachmentFileName,
        long attachmentId,
        string issueCreatorId,
        string issueId,
        string downloadPath,
        IAttachmentsStore attachmentsStore,
        CancellationToken cancellationToken = default)
    {
        if (!attachmentsStore.Exists(attachmentFileName))
        {
            await _attachmentsService.DownloadAsync(attachmentId, issueCreatorId, issueId, downloadPath, cancellationToken);
        }
    }
    
    private string GetTempFilePath(string attachmentId, string attachmentName, IAttachmentTempFilesStore tempFilesStore, string attachmentPath)
    {
        var tempFilePath = tempFilesStore.GetTempFilePath(attachmentId, attachmentName);

        MakeTempFileCopyIfNeeded(attachmentId, attachmentName, tempFilesStore, attachmentPath, tempFilePath);

        return tempFilePath;
    }

    private void MakeTempFileCopyIfNeeded(string attachmentId, string attachmentName, IAttachmentTempFilesStore tempFilesStore, string attachmentPath, string tempFilePath)
    {
        if (!tempFilesStore.Exists(attachmentId, attachmentName))
        {
            // Creates the id-keyed directory first, because File.Copy does not create missing
            // directories.
            tempFilesStore.CreateDirectory(attachmentId);
            MakeFileCopy(attachmentPath, tempFilePath);
        }
    }
    
    private void MakeFileCopy(string sourcePath, string destinationPath)
    {
        // Overwrite is true, so an existing file at the destination is replaced instead of raising
        // IOException.
        File.Copy(sourcePath, destinationPath, true);
    }
}
