/*
 * Turns the raw data loaded for one issue into the IssueData model, as seen by one viewing user.
 * The public BuildIssueData extension on the user id passes the default assignee, requester and
 * state rules as delegates into the private overload, which does all the mapping. That overload
 * merges stored and still-uploading attachments, attaches reactions and mentions to comment
 * activities, picks the viewer's own reminder, filters and sorts the checklist, and normalises
 * stored timestamps to UTC kind. MapDescriptionContents turns the description fields into an
 * ordered list of content parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using TaskManager.ReadModel.IssueSummaries;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues.Mappers;

internal static class IssueDataMapper
{
    /// <summary>
    /// Collapses stored issue states into the three states the model exposes: Pending, Open and
    /// Rejected all map to Open, while InReview and Resolved pass through unchanged. Any other
    /// value throws ArgumentOutOfRangeException, so a new IssueState member makes mapping fail
    /// until it is added here.
    /// </summary>
    static IssueState MapState(IssueState state)
    {
        return state switch
               {
                   IssueState.Pending or IssueState.Open or IssueState.Rejected => IssueState.Open,
                   IssueState.InReview => IssueState.InReview,
                   IssueState.Resolved => IssueState.Resolved,
                   _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
               };
    }

    /// <summary>
    /// Default requester rule: returns the stored requester id unchanged, whoever the viewing user
    /// is.
    /// </summary>
    static string CalculateRequesterUserId(string userId, string requesterUserId)
    {
        return requesterUserId;
    }

    /// <summary>
    /// Pairs the assignee id to show with the invitation details, if any, so one delegate call can
    /// supply both values to the result.
    /// </summary>
    record AssigneeData(string AssigneeId, IssueData.AssigneeInvitationDetails AssigneeInvitation);

    /// <summary>
    /// When a loaded invitation record exists, the assignee shown is the issue's requester and the
    /// details come from that record. Otherwise, if the issue only stores an invitation id, the
    /// details are rebuilt from the issue's own fields. With neither, the issue's assignee is used
    /// and the invitation is null.
    /// </summary>
    static AssigneeData BuildAssigneeData(string userId, IssueRelatedData issueData)
    {
        var issueAssigneeId = issueData.Issue.AssigneeId;
        if (issueData.AssigneeInvitation != null)
        {
            // While an invitation record is present, the requester stands in as the assignee.
            issueAssigneeId = issueData.Issue.RequesterId;
        }

        IssueData.AssigneeInvitationDetails assigneeInvitationDetails = null;
        if (issueData.AssigneeInvitation != null)
        {
            // If the invitation names no designated acceptor, the viewing user is recorded as the
            // pending assignee, so two viewers of the same issue can see different pending
            // assignees.
            assigneeInvitationDetails = new IssueData.AssigneeInvitationDetails
                                        {
                                            RequesterUserId = issueData.AssigneeInvitation.RequesterId,
                                            PendingAssigneeUserId = issueData.AssigneeInvitation.DesignatedAcceptorId ?? userId,
                                            Id = issueData.AssigneeInvitation.Id,
                                            InvitedWorkgroupId = issueData.Issue.WorkgroupId,
                                            IsRejectable = issueData.AssigneeInvitation.IsRejectable
                                        };
        }
        else if (issueData.Issue.AssigneeInvitationId != null)
        {
            // Without a loaded record there is no rejectability flag to read, so these details are
            // always marked not rejectable, and the pending assignee is the issue's stored
            // assignee.
            assigneeInvitationDetails = new IssueData.AssigneeInvitationDetails
                                        {
                                            RequesterUserId = issueData.Issue.RequesterId,
                                            PendingAssigneeUserId = issueData.Issue.AssigneeId,
                                            Id = issueData.Issue.AssigneeInvitationId,
                                            InvitedWorkgroupId = issueData.Issue.WorkgroupId,
                                            IsRejectable = false
                                        };
        }

        return new AssigneeData(issueAssigneeId, assigneeInvitationDetails);
    }

    /// <summary>
    /// Entry point, called as an extension on the viewing user's id. It supplies the standard
    /// assignee, requester and state rules to the private overload, which does the real work.
    /// </summary>
    public static IssueData BuildIssueData(this string userId, ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator, IssueRelatedData issueData,
                                           IEnumerable<IssueCommentReaction> commentReactions, IEnumerable<IssueCommentMentions> commentMentions, IEnumerable<IssueWatcher> observers)
    {
        return BuildIssueData(userId, attachmentThumbnailsUrlGenerator, issueData, commentReactions, commentMentions, observers, BuildAssigneeData, CalculateRequesterUserId,
                              MapState);
    }

    /// <summary>
    /// Takes the assignee, requester and state rules as delegates, so the same mapping can run with
    /// other rules. Reactions, mentions and observers are enumerated as given, with no null checks.
    /// </summary>
    static IssueData BuildIssueData(string userId, ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator, IssueRelatedData issueData,
                                    IEnumerable<IssueCommentReaction> commentReactions, IEnumerable<IssueCommentMentions> commentMentions, IEnumerable<IssueWatcher> observers,
                                    Func<string, IssueRelatedData, AssigneeData> buildAssigneeData, Func<string, string, string> calculateRequesterUserId, Func<IssueState, IssueState> mapState)
    {
        var issueView = issueData.Issue;

        // A null attachment list is treated as empty. The result is materialised with ToList
        // because upload entries are appended to it below. An attachment whose Uploaded flag is
        // false is still listed, with IsLoading set.
        var issueAttachments = (issueData.Attachments ?? Enumerable.Empty<IssueAttachmentView>()).Select(x => new Attachment
                                                                                                              {
                                                                                                                  Id = x.Id.ToString(),
                                                                                                                  CollaboratorUserId = x.AuthorUserId,
                                                                                                                  Thumbnail = x.ThumbnailAvailable
                                                                                                                              ? new Attachment.ThumbnailData
                                                                                                                                {
                                                                                                                                    Url = attachmentThumbnailsUrlGenerator.CreateThumbnailUrl(x.Id.ToString(), issueView.CreatorId, issueView.Id)
                                                                                                                                }
                                                                                                                              : null,
                                                                                                                  Name = x.Name,
                                                                                                                  Extension = x.Extension,
                                                                                                                  Size = x.Size,
                                                                                                                  IssueId = x.IssueId.ToString(),
                                                                                                                  IssueOwnerId = issueView.OwnerUserId,
                                                                                                                  IsLoading = !x.Uploaded,
                                                                                                                  ThumbnailAvailable = x.ThumbnailAvailable
                                                                                                              }).ToList();

        var issueUploadingAttachments = issueData.UploadingAttachments;
        // Upload entries are merged in only when there are any, each credited to the viewing user
        // as its collaborator.
        if (issueUploadingAttachments.Any())
        {
            // Skips uploads whose id matches an attachment already in the list. The filter is lazy
            // and runs inside AddRange, so an upload appended earlier is also in the list when
            // later uploads are checked. Two uploads with the same id therefore yield one entry.
            var uploadingAttachments = issueUploadingAttachments.Where(x => !issueAttachments.Any(a => a.Id == x.AttachmentId))
                                                                .Select(x => new Attachment
                                                                             {
                                                                                 Id = x.AttachmentId.ToString(),
                                                                                 Name = x.Name,
                                                                                 Extension = x.Extension,
                                                                                 Size = x.Size,
                                                                                 CollaboratorUserId = userId,
                                                                                 Thumbnail = x.IsThumbnailAvailable
                                                                                             ? new Attachment.ThumbnailData
                                                                                               {
                                                                                                   Url = attachmentThumbnailsUrlGenerator.CreateThumbnailUrl(x.AttachmentId.ToString(), issueView.OwnerUserId, issueView.Id)
                                                                                               }
                                                                                             : null,
                                                                                 IssueId = x.IssueId.ToString(),
                                                                                 IssueOwnerId = x.IssueCreatorId.ToString(),
                                                                                 IsLoading = true,
                                                                                 ThumbnailAvailable = x.IsThumbnailAvailable
                                                                             });
            issueAttachments.AddRange(uploadingAttachments);
        }

        // The activity stream is copied into a list, so the comment activities inside it can be
        // enriched in place and the same list returned as ActivityStream.
        var activities = issueData.ActivityStream ?? Enumerable.Empty<IssueActivity>();
        var issueActivityStream = activities.ToList();

        // Groups reactions by comment and then by reaction type. For example, on comment c1, u1
        // and u2 reacting "like" and u3 reacting "heart" give two entries: like with [u1, u2] and
        // heart with [u3]. GroupBy keys are distinct, so ToDictionary meets no duplicate keys.
        var commentIdToReactions = commentReactions.GroupBy(x => x.CommentId)
                                                   .ToDictionary(cr => cr.Key,
                                                                 cr => cr.GroupBy(g => g.ReactionType)
                                                                         .Select(g => new CommentAddedActivity.Reaction { ReactionType = g.Key, ReactedUsersIds = g.Select(r => r.UserId).ToList() })
                                                                         .ToList());

        // Flattens every mention set recorded for a comment into one list. Two
        // IssueCommentMentions rows for the same comment with two mentions each give that comment
        // four Mention entries.
        var commentIdToMention = commentMentions.GroupBy(x => x.CommentId)
                                                .ToDictionary(cm => cm.Key,
                                                              cm => cm.SelectMany(x => x.Mentions)
                                                                      .Select(x => new CommentAddedActivity.Mention
                                                                                   {
                                                                                       MentionedId = x.MentionedId,
                                                                                       MentionedText = x.MentionedText,
                                                                                       MentionedType = x.MentionedType
                                                                                   }).ToList());

        // Reactions and mentions are set on the comment activity objects themselves. A comment
        // with no matching entry keeps whatever Reactions or Mentions it already had.
        foreach (var comment in issueActivityStream.OfType<CommentAddedActivity>())
        {
            var id = comment.CommentId;
            if (commentIdToReactions.TryGetValue(id, out var reactions))
            {
                comment.Reactions = reactions;
            }

            if (commentIdToMention.TryGetValue(id, out var mentions))
            {
                comment.Mentions = mentions;
            }
        }

        // Reminders are kept per user. Only the viewing user's own reminder date is exposed, and
        // it is null when that user has none.
        DateTime? remindDate = null;
        if (issueView.Reminders.TryGetValue(userId, out var reminderDate))
        {
            remindDate = reminderDate;
        }

        // Starts as an empty list, so Checklist is never null. When items exist, deleted ones are
        // dropped and the rest sorted by SortOrder. No ToList follows, so the filtering and
        // sorting run again each time Checklist is enumerated.
        IEnumerable<IssueData.IssueChecklistItem> issueChecklistItems = new List<IssueData.IssueChecklistItem>();
        if (issueView.ChecklistItems != null)
        {
            issueChecklistItems = issueView.ChecklistItems.Where(x => !x.IsDeleted)
                                           .OrderBy(x => x.SortOrder)
                                           .Select(x => new IssueData.IssueChecklistItem
                                                        {
                                                            Id = x.Id.ToString(),
                                                            SortOrder = x.SortOrder,
                                                            Title = x.Title,
                                                            IsChecked = x.IsChecked
                                                        });
        }

        // The delegate chooses which id appears as assignee and whether invitation details are
        // attached; see BuildAssigneeData for the default rule.
        var assigneeData = buildAssigneeData(userId, issueData);  

        var result = new IssueData
                     {
                         RequesterUserId = calculateRequesterUserId(userId, issueView.RequesterId),

                         AssigneeUserId = assigneeData.AssigneeId,
                         AssigneeInvitation = assigneeData.AssigneeInvitation,

                         DescriptionLastEditDate = issueView.DescriptionLastEditDate.HasValue ? DateTime.SpecifyKind(issueView.DescriptionLastEditDate.Value, DateTimeKind.Utc) : issueView.DescriptionLastEditDate,
                         DelayDate = issueView.DelayDate,
                         DueDate = issueView.DueDate,
                         DescriptionContents = MapDescriptionContents(issueView),

                         Id = issueView.Id,
                         Title = issueView.Title,
                         AiActionsAvailable = new IssueData.AvailableAiActions
                                              {
                                                  TitleCorrection = issueView.TitleCorrectionAvailable
                                              },
                         Cycle = CycleDetails.Map(issueData.Cycle),
                         State = mapState(issueView.State),
                         Contexts = issueData.ContextIds.Select(contextId => new IssueData.AttachedContext
                                                                             {
                                                                                 Id = contextId
                                                                             }).ToList(),
                         WorkgroupContexts = (issueData.WorkgroupContextIds ?? Enumerable.Empty<string>()).Select(contextId => new IssueData.AttachedContext
                                                                                                                               {
                                                                                                                                   Id = contextId
                                                                                                                               }).ToList(),
                         ActivityStream = issueActivityStream,
                         RemindDate = remindDate,
                         Attachments = issueAttachments,
                         CommentsAttachments = issueData.CommentsAttachments.Select(x => new IssueData.CommentAttachment
                                                                                         {
                                                                                             AttachmentId = x.AttachmentId.ToString(),
                                                                                             CommentId = x.CommentId
                                                                                         }).ToList(),
                         Checklist = issueChecklistItems,
                         ResolvedAt = issueView.ResolvedAt.HasValue ? DateTime.SpecifyKind(issueView.ResolvedAt.Value, DateTimeKind.Utc) : issueView.ResolvedAt,
                         Lifecycle = new IssueData.LifecycleData
                                     {
                                         Stage = issueView.LifecycleStage
                                     },
                         WorkgroupId = issueView.WorkgroupId,
                         HelpRequested = issueView.HelpRequested,
                         HelpRequest = issueView.HelpRequested
                                           ? new IssueData.HelpRequestData
                                             {
                                                 HelpRequesterUserId = issueView.HelpRequesterUserId,
                                                 HelpProviderUserId = issueView.HelperUserId
                                             }
                                           : null,
                         ProjectId = issueData.ProjectId,
                         IsLocked = issueData.IsLocked,
                         ActivityStreamLastSeenAt = issueData.ActivityStreamLastSeenAt.HasValue ? DateTime.SpecifyKind(issueData.ActivityStreamLastSeenAt.Value, DateTimeKind.Utc) : issueData.ActivityStreamLastSeenAt,
                         NotSeenNotifications = issueData.NewActivityBoxItems.Select(x => new IssueData.IssueNotification
                                                                                          {
                                                                                              Id = x.NotificationId,
                                                                                              Type = x.Subcategory,
                                                                                              Time = DateTime.SpecifyKind(x.CreatedAt, DateTimeKind.Utc),
                                                                                              Data = x.Data
                                                                                          }).ToList(),
                         Summary = issueData.Summary != null
                                       ? new IssueSummary
                                         {
                                             SummaryId = issueData.Summary.SummaryId,
                                             Status = issueData.Summary.Status,
                                             Content = new IssueSummaryContent
                                                       {
                                                           Text = issueData.Summary.Text
                                                       }
                                         }
                                       : null,
                         Watchers = observers.Select(x => new IssueData.IssueWatcher
                                                          {
                                                              UserId = x.UserId,
                                                              AddedDate = x.AddedDate
                                                          }),
                         ExternalLinks = (issueData.ExternalLinks ?? Enumerable.Empty<ExternalLinkProjection>()).Select(x => new IssueData.ExternalLink
                                                                                                                            {
                                                                                                                                Id = x.Id.ToString(),
                                                                                                                                Url = x.Url,
                                                                                                                                ExternalId = x.ExternalId,
                                                                                                                                Type = x.Type,
                                                                                                                                CreatorUserId = x.CreatorUserId
                                                                                                                            }).ToList(),
                         CreatedAt = DateTime.SpecifyKind(issueView.CreatedAt, DateTimeKind.Utc)
                     };
        return result;
    }

    /// <summary>
    /// Produces description parts in a fixed order: text, then recording, then transcription. Each
    /// part appears only when its source field is set, so the list can be empty.
    /// </summary>
    static List<IssueData.DescriptionContent> MapDescriptionContents(IssueDetailsView issueView)
    {
        var result = new List<IssueData.DescriptionContent>();
        // Whitespace-only text is treated as no text, so a description of "   " adds no text part.
        if (!string.IsNullOrWhiteSpace(issueView.DescriptionText))
        {
            result.Add(new IssueData.TextDescriptionContent { Text = issueView.DescriptionText });
        }

        // A recording is added only when its URL has visible characters. A missing attachment id
        // leaves AttachmentId null, through the null-conditional ToString.
        if (!string.IsNullOrWhiteSpace(issueView.DescriptionRecordingUrl))
        {
            result.Add(new IssueData.RecordingDescriptionContent
                       {
                           Recording = new IssueData.RecordingAttachment
                                       {
                                           Url = issueView.DescriptionRecordingUrl,
                                           AttachmentId = issueView.DescriptionRecordingAttachmentId?.ToString()
                                       }
                       });
        }

        // Unlike text and recording, the transcription is only checked for null. An empty
        // transcription string still adds a part, together with its confidence value.
        if (issueView.DescriptionTranscription != null)
        {
            result.Add(new IssueData.TranscriptionDescriptionContent { Text = issueView.DescriptionTranscription, Confidence = issueView.DescriptionTranscriptionConfidence });
        }

        return result;
    }
}
