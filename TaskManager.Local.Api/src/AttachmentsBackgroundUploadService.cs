/*
 * Every 10 seconds, this goes through all logged-in user profiles. For each profile that is
 * schema-upgraded and initialized, it opens a user lifetime scope and uploads at most one queued
 * attachment. An upload reads the file from the profile's upload store, sends it through the
 * attachment service and marks the queue item uploaded. It then dispatches AddAttachment, and
 * removes the item, or MarkAttachmentUploaded. Finally it tells every SignalR client and deletes
 * the local copy. Any exception in those steps is logged at debug level and not rethrown, so the
 * remaining profiles still run.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Common.Extensions.Task;
using TaskManager.EventSourcing.Commands;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Hosting;
using TaskManager.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Application.Issues;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.PushNotifications.AttachmentsUploadQueue;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Models;

namespace TaskManager.Local.Api;

public class AttachmentsBackgroundUploadService : IntervalJobHostedService
{
    private readonly IUserProfilesService _userProfiles;
    private readonly ILifetimeScope _scope;
    private readonly IHubContext<AttachmentsUploadQueueNotificationsHub, IAttachmentsUploadQueueNotifications>
        _notificationsHub;

    public AttachmentsBackgroundUploadService(
        ILogger<AttachmentsBackgroundUploadService> logger,
        IUserProfilesService userProfiles,
        ILifetimeScope scope,
        IHubContext<AttachmentsUploadQueueNotificationsHub, IAttachmentsUploadQueueNotifications> notificationsHub
    ) : base(logger, TimeSpan.FromSeconds(10))
    {
        _userProfiles = userProfiles;
        _scope = scope;
        _notificationsHub = notificationsHub;
    }

    protected override void ExecuteJob(CancellationToken token)
    {
        var userProfiles = _userProfiles.GetLoggedInUsers();

        foreach (var userProfile in userProfiles)
        {
            // Log entries inside carry the user and instance ids. The cancellation check sits
            // inside the using, so returning early still disposes the logging scope.
            using (Logger.BeginUserScope(userProfile.UserId, userProfile.InstanceId))
            {
                if (token.IsCancellationRequested) return;
                // Profiles that are not yet upgraded or initialized are skipped for this run only;
                // each later run checks them again.
                if (!userProfile.HasSchemaUpgraded || !userProfile.IsInitialized) continue;

                // The user lifetime scope is built on a background-service scope. Services
                // resolved from it below work on this profile's data.
                var userScope = _scope.BeginBackgroundServiceScope().BeginUserLifetimeScope(userProfile);

                using (userScope)
                {
                    ExecuteUserScopeJob(userScope, userProfile, token);
                }
            }
        }
    }

    private void ExecuteUserScopeJob(
        ILifetimeScope userScope,
        UserProfile userProfile,
        CancellationToken cancellationToken
    )
    {
        var queueRepository = userScope.Resolve<IAttachmentsUploadQueueRepository>();
        var attachmentService = userScope.Resolve<IAttachmentsService>();
        var attachmentsStore = userProfile.GetAttachmentsStore();
        var commands = userScope.Resolve<IDispatchCommand>();
        var thumbnailUrl = userScope.Resolve<ICreateAttachmentThumbnailUrl>();

        // Only one item is taken per user per run. For example, six queued items need at least six
        // runs, about a minute at the 10-second interval. Null means the queue is empty and
        // nothing else happens.
        var queueItem = queueRepository.GetNextItem();
        
        if (queueItem is null) return;

        // The tracing activity covers both the upload and the catch block and ends when the method
        // returns.
        using var activityScope = ActivityScope.Start("attachment-upload");
        try
        {
            var filePath = attachmentsStore.UploadStore.GetFullPath(queueItem.AttachmentId);

            // If the upload throws, none of the steps below run, so the item is not marked and the
            // local file stays in the upload store.
            attachmentService.Upload(
                queueItem.AttachmentId,
                queueItem.IssueCreatorId,
                queueItem.IssueId,
                filePath,
                cancellationToken
            );
            // This marking happens before any command is dispatched. If the command then fails,
            // the item stays marked uploaded but is not removed.
            queueRepository.MarkUploaded(queueItem.AttachmentId);

            if (queueItem.AddToIssueAfterUpload)
            {
                // SendAsync is waited on; the queue item is removed only after the command
                // finishes.
                commands.SendAsync(new AddAttachment
                {
                    Name = queueItem.Name,
                    AttachmentId = queueItem.AttachmentId,
                    AuthorId = queueItem.UploaderId,
                    IssueId = queueItem.IssueId,
                    IsThumbnailAvailable = queueItem.IsThumbnailAvailable,
                    Size = queueItem.Size,
                    Uploaded = true,
                    Extension = queueItem.Extension
                }).GetAwaiter().GetResult();
                
                queueRepository.RemoveItem(queueItem.AttachmentId);
            }
            else
            {
                // This task is not waited on, and in this branch the queue item is not removed
                // from the repository.
                commands.SendAsync(new MarkAttachmentUploaded
                {
                    AttachmentId = queueItem.AttachmentId,
                    AuthorId = queueItem.UploaderId,
                    IssueId = queueItem.IssueId,
                });
            }

            // Every connected client gets the finished attachment, with its ids as strings. A
            // thumbnail URL is built only when a thumbnail is available; otherwise it is null.
            // FireAndForget means the send does not block the job.
            _notificationsHub.Clients.All
                .AttachmentUploaded(
                    new Attachment
                    {
                        Extension = queueItem.Extension,
                        Id = queueItem.AttachmentId.ToString(),
                        IssueId = queueItem.IssueId.ToString(),
                        IssueOwnerId = queueItem.IssueCreatorId.ToString(),
                        Name = queueItem.Name,
                        Size = queueItem.Size,
                        ThumbnailAvailable = queueItem.IsThumbnailAvailable,
                        CollaboratorUserId = queueItem.UploaderId.ToString(),
                        Thumbnail = queueItem.IsThumbnailAvailable
                            ? new Attachment.ThumbnailData
                            {
                                Url = thumbnailUrl.CreateThumbnailUrl(
                                    queueItem.AttachmentId.ToString(),
                                    queueItem.IssueCreatorId,
                                    queueItem.IssueId
                                )
                            }
                            : null,
                        IsLoading = false
                    }
                )
                .FireAndForget();

            // The local copy is deleted only once every step above has finished without throwing.
            attachmentsStore.UploadStore.RemoveAttachment(queueItem.AttachmentId);
        }
        catch (Exception e)
        {
            // The exception is swallowed here. Other users' uploads in the same run go on.
            Logger.LogDebug(e, $"Error uploading attachment {queueItem.AttachmentId}");
        }
    }
}
