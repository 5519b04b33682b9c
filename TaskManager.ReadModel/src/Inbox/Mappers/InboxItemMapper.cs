/*
 * Turns a stored inbox item with its issue data into the client inbox DTO. The payload holds the
 * built issue under "issue", then the item's own stored data. It then adds actor user ids that
 * older data may lack, chosen by subcategory. The creation time is marked as UTC.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.ReadModel.Inbox.Dto;
using TaskManager.ReadModel.Inbox.Queryable.Data;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using IssueRelatedData = TaskManager.ReadModel.Issues.Queryable.Data.IssueRelatedData;

namespace TaskManager.ReadModel.Inbox.Mappers;

internal static class InboxItemMapper
{
    /// <summary>
    /// Public entry point. It passes IssueDataMapper.BuildIssueData as the builder for the issue
    /// payload.
    /// </summary>
    public static Dto.InboxItem BuildIssueData(string userId, ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator, TaskManager.ReadModel.Inbox.Queryable.Data.InboxItemWithIssueData inboxData, IEnumerable<IssueCommentReaction> issueCommentsReactions, IEnumerable<IssueCommentMentions> issueCommentsMentions, IEnumerable<IssueWatcher> issueWatchers)
    {
        return BuildIssueData(userId, attachmentThumbnailsUrlGenerator, inboxData, issueCommentsReactions, issueCommentsMentions, issueWatchers, Issues.Mappers.IssueDataMapper.BuildIssueData);
    }

    /// <summary>
    /// Does the assembly. The issue payload comes from the supplied builder delegate.
    /// </summary>
    private static Dto.InboxItem BuildIssueData(string userId, ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator, InboxItemWithIssueData inboxData, IEnumerable<IssueCommentReaction> issueCommentsReactions, IEnumerable<IssueCommentMentions> issueCommentsMentions, IEnumerable<IssueWatcher> issueWatchers, Func<string, ICreateAttachmentThumbnailUrl, IssueRelatedData, IEnumerable<IssueCommentReaction>, IEnumerable<IssueCommentMentions>, IEnumerable<IssueWatcher>, Issues.Contract.IssueData> issueDataBuilder)
    {
        // Only the first related issue is used. First throws if IssuesRelatedData is empty.
        IssueRelatedData issueData = inboxData.IssuesRelatedData.First();
        // "issue" is inserted before the stored data, and TryAdd never overwrites, so a stored
        // "issue" key is dropped.
        var data = new Dictionary<string, object>
            { { "issue", issueDataBuilder(userId, attachmentThumbnailsUrlGenerator, issueData, issueCommentsReactions, issueCommentsMentions, issueWatchers) } };
        foreach (var item in inboxData.Data)
            data.TryAdd(item.Key, item.Value);
        // Runs after the merge, so keys from the stored data take priority over the derived
        // fallbacks.
        FillActorsDataForBackwardCompatibility(inboxData, data, issueData);
        return new Dto.InboxItem
        {
            Data = data,
            Category = inboxData.Category,
            Subcategory = inboxData.Subcategory,
            CreatedAt = DateTime.SpecifyKind(inboxData.CreatedAt, DateTimeKind.Utc),
            Id = inboxData.InboxItemId
        };
    }

    /// <summary>
    /// Adds one actor id key for known subcategories, only when that key is absent. Unknown
    /// subcategories add nothing. For example, "Resolved" without resolverUserId gets
    /// resolverUserId = the issue's RequesterId. "MovedToReview" and "HelpRequested" use AssigneeId
    /// instead.
    /// </summary>
    private static void FillActorsDataForBackwardCompatibility(InboxItemWithIssueData inboxData, Dictionary<string, object> data, IssueRelatedData issueData)
    {
        if (inboxData.Subcategory == "MovedToReview")
        {
            // Add cannot throw here because the key was just checked as absent.
            if (!data.ContainsKey("reviewerUserId"))
                data.Add("reviewerUserId", issueData.Issue.AssigneeId);
        }
        else if (inboxData.Subcategory == "Resolved")
        {
            if (!data.ContainsKey("resolverUserId"))
                data["resolverUserId"] = issueData.Issue.RequesterId;
        }
        else if (inboxData.Subcategory == "HelpProvided")
        {
            if (!data.ContainsKey("helperUserId"))
                data["helperUserId"] = issueData.Issue.RequesterId;
        }
        else if (inboxData.Subcategory == "AssigneeInvitationRejected")
        {
            if (!data.ContainsKey("rejecterUserId"))
            {
                // Picks the earliest rejection activity by time. If there is none, MinBy gives
                // null and no key is added.
                RejectedByAssigneeActivity? activity = issueData.ActivityStream.OfType<RejectedByAssigneeActivity>().MinBy(asi => asi.Time);

                if (activity != null)
                    data["rejecterUserId"] = activity.Collaborator.UserId;
            }
        }
        else if (inboxData.Subcategory == "Reopened")
        {
            if (!data.ContainsKey("openerUserId"))
                data["openerUserId"] = issueData.Issue.RequesterId;
        }
        else if (inboxData.Subcategory == "ReviewDeclined")
        {
            if (!data.ContainsKey("reviewerUserId"))
                data["reviewerUserId"] = issueData.Issue.RequesterId;
        }
        else if (inboxData.Subcategory == "AssigneeInvitationReceived")
        {
            if (!data.ContainsKey("inviterUserId"))
                if (issueData.AssigneeInvitation != null)
                    data["inviterUserId"] = issueData.AssigneeInvitation.RequesterId;
        }
        else if (inboxData.Subcategory == "RequesterInvitationReceived")
        {
            if (!data.ContainsKey("inviterUserId"))
                data["inviterUserId"] = issueData.Issue.RequesterId;
        }
        else if (inboxData.Subcategory == "UserSetAsRequester")
        {
            if (!data.ContainsKey("editorUserId"))
                data["editorUserId"] = issueData.Issue.RequesterId;
        }
        else if (inboxData.Subcategory == "HelpRequested")
        {
            if (!data.ContainsKey("helpRequestingUserId"))
                data["helpRequestingUserId"] = issueData.Issue.AssigneeId;
        }
    }
}
