-- Issues: details, lists and order, lifecycle, comments, attachments, watchers, assistance,
-- summaries, cycles and projects.
-- Materialized views are the tables of the EF model that 010 MaterializedViewsContext builds from
-- the 010 DataAccess/Mappers configurations over the 011 view classes (read by the 011 queries
-- through IMaterializedViewsReadContext, written by the 013 projections); OwnerUserId is the
-- owner column added to every user-scoped view and joined to its key. Views that are events based
-- also have a changelog_ table (the key plus CommandId and ChangeReason; 013
-- MaterializedViewsChangelogEntitiesConfigurationBuilder, 010 LocalApplyCommandsChangelogQueryBuilder)
-- and a snapshot_ table (013 MaterializedViewsSnapshotEntitiesConfigurationBuilder, 010
-- LocalConsentedViewStateRestorationQueryBuilder).

CREATE TABLE "view_comment_mentions" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "CommentId" TEXT NULL,
    "Mentions" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_comment_mentions" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_comment_reactions" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ReactionType" TEXT NULL,
    "UserId" TEXT NULL,
    "IssueId" TEXT NULL,
    "CommentId" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_comment_reactions" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_cycle_activations" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "ActivatedAt" TEXT NOT NULL,
    "CycleOccurrenceId" TEXT NULL,
    "ResolvedAt" TEXT NULL,
    "NotificationSent" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_cycle_activations" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_cycle_details" (
    "OwnerUserId" TEXT NOT NULL,
    "Id" TEXT NOT NULL,
    "CycleType" TEXT NOT NULL,
    "DaysOfWeek" TEXT NULL,
    "FirstDayOfMonth" INTEGER NULL,
    "LastDayOfMonth" INTEGER NULL,
    "DayOfMonth" INTEGER NULL,
    "MonthOfYear" INTEGER NULL,
    "NextOccurrenceDate" TEXT NULL,
    "CurrentOccurrenceDate" TEXT NULL,
    "IssueOccurrenceDate" TEXT NULL,
    "Reminders" TEXT NULL,
    "Interval" INTEGER NOT NULL,
    "DueDateShift" INTEGER NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_cycle_details" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_issue_assignee_invitation" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "RequesterId" TEXT NULL,
    "DesignatedAcceptorId" TEXT NULL,
    "IsRejectable" INTEGER NOT NULL,
    "IsAccepted" INTEGER NOT NULL,
    "IsRejected" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issue_assignee_invitation" PRIMARY KEY ("OwnerUserId", "Id")
);

CREATE TABLE "changelog_view_issue_assignee_invitation" (
    "CommandId" INTEGER NOT NULL,
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "RequesterId" TEXT NULL,
    "DesignatedAcceptorId" TEXT NULL,
    "IsRejectable" INTEGER NOT NULL,
    "IsAccepted" INTEGER NOT NULL,
    "IsRejected" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issue_assignee_invitation" PRIMARY KEY ("CommandId", "OwnerUserId", "Id")
);

CREATE TABLE "snapshot_view_issue_assignee_invitation" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "RequesterId" TEXT NULL,
    "DesignatedAcceptorId" TEXT NULL,
    "IsRejectable" INTEGER NOT NULL,
    "IsAccepted" INTEGER NOT NULL,
    "IsRejected" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issue_assignee_invitation" PRIMARY KEY ("OwnerUserId", "Id")
);

CREATE TABLE "view_issue_assistant_conversation_messages" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ConversationId" TEXT NULL,
    "MessageId" INTEGER NOT NULL,
    "Message" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issue_assistant_conversation_messages" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_issue_external_links" (
    "Id" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "Type" TEXT NOT NULL,
    "Url" TEXT NOT NULL,
    "ExternalId" TEXT NULL,
    "CreatedByUserId" TEXT NOT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issue_external_links" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "changelog_view_issue_external_links" (
    "CommandId" INTEGER NOT NULL,
    "Id" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "IssueId" TEXT NULL,
    "Type" TEXT NULL,
    "Url" TEXT NULL,
    "ExternalId" TEXT NULL,
    "CreatedByUserId" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issue_external_links" PRIMARY KEY ("CommandId", "Id", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issue_external_links" (
    "Id" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "Type" TEXT NULL,
    "Url" TEXT NULL,
    "ExternalId" TEXT NULL,
    "CreatedByUserId" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issue_external_links" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_issue_watchers" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "WatcherUserId" TEXT NULL,
    "AddedDate" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issue_watchers" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_issues_activity_streams" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "Items" TEXT NULL,
    "Version" INTEGER NOT NULL,
    "LastSeenAt" TEXT NULL,
    CONSTRAINT "PK_view_issues_activity_streams" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "changelog_view_issues_activity_streams" (
    "CommandId" INTEGER NOT NULL,
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "IssueId" TEXT NULL,
    "Items" TEXT NULL,
    "Version" INTEGER NOT NULL,
    "LastSeenAt" TEXT NULL,
    CONSTRAINT "PK_changelog_view_issues_activity_streams" PRIMARY KEY ("CommandId", "ViewId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issues_activity_streams" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "Items" TEXT NULL,
    "Version" INTEGER NOT NULL,
    "LastSeenAt" TEXT NULL,
    CONSTRAINT "PK_snapshot_view_issues_activity_streams" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_issues_attachments" (
    "Id" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "IssueOwnerId" TEXT NULL,
    "AuthorUserId" TEXT NULL,
    "Name" TEXT NULL,
    "ThumbnailAvailable" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    "Extension" TEXT NULL,
    "Size" INTEGER NULL,
    "Uploaded" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_attachments" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "changelog_view_issues_attachments" (
    "CommandId" INTEGER NOT NULL,
    "Id" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "IssueId" TEXT NULL,
    "IssueOwnerId" TEXT NULL,
    "AuthorUserId" TEXT NULL,
    "Name" TEXT NULL,
    "ThumbnailAvailable" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    "Extension" TEXT NULL,
    "Size" INTEGER NULL,
    "Uploaded" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issues_attachments" PRIMARY KEY ("CommandId", "Id", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issues_attachments" (
    "Id" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "IssueOwnerId" TEXT NULL,
    "AuthorUserId" TEXT NULL,
    "Name" TEXT NULL,
    "ThumbnailAvailable" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    "Extension" TEXT NULL,
    "Size" INTEGER NULL,
    "Uploaded" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issues_attachments" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_issues_comments_attachments" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "CommentId" TEXT NULL,
    "AttachmentId" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_comments_attachments" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "changelog_view_issues_comments_attachments" (
    "CommandId" INTEGER NOT NULL,
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "IssueId" TEXT NULL,
    "CommentId" TEXT NULL,
    "AttachmentId" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issues_comments_attachments" PRIMARY KEY ("CommandId", "Id", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issues_comments_attachments" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "CommentId" TEXT NULL,
    "AttachmentId" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issues_comments_attachments" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_issues_details" (
    "OwnerUserId" TEXT NOT NULL,
    "Id" TEXT NOT NULL,
    "CreatorId" TEXT NULL,
    "AssigneeId" TEXT NULL,
    "RequesterId" TEXT NULL,
    "Title" TEXT NULL,
    "TitleCorrectionAvailable" INTEGER NOT NULL,
    "DescriptionText" TEXT NULL,
    "DescriptionRecordingUrl" TEXT NULL,
    "DescriptionRecordingAttachmentId" INTEGER NULL,
    "DescriptionTranscription" TEXT NULL,
    "DescriptionTranscriptionConfidence" REAL NULL,
    "DescriptionLastEditDate" TEXT NULL,
    "State" TEXT NOT NULL,
    "DueDate" TEXT NULL,
    "DelayDate" TEXT NULL,
    "InfiniteDelay" INTEGER NOT NULL,
    "CycleId" TEXT NULL,
    "Reminders" TEXT NULL,
    "ChecklistItems" TEXT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "LifecycleStage" TEXT NOT NULL,
    "ResolvedAt" TEXT NULL,
    "AssigneeInvitationId" TEXT NULL,
    "WorkgroupId" TEXT NULL,
    "HelpRequested" INTEGER NOT NULL,
    "HelperUserId" TEXT NULL,
    "HelpRequesterUserId" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_details" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "changelog_view_issues_details" (
    "CommandId" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Id" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "CreatorId" TEXT NULL,
    "AssigneeId" TEXT NULL,
    "RequesterId" TEXT NULL,
    "Title" TEXT NULL,
    "TitleCorrectionAvailable" INTEGER NOT NULL,
    "DescriptionText" TEXT NULL,
    "DescriptionRecordingUrl" TEXT NULL,
    "DescriptionRecordingAttachmentId" INTEGER NULL,
    "DescriptionTranscription" TEXT NULL,
    "DescriptionTranscriptionConfidence" REAL NULL,
    "DescriptionLastEditDate" TEXT NULL,
    "State" TEXT NOT NULL,
    "DueDate" TEXT NULL,
    "DelayDate" TEXT NULL,
    "InfiniteDelay" INTEGER NOT NULL,
    "CycleId" TEXT NULL,
    "Reminders" TEXT NULL,
    "ChecklistItems" TEXT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "LifecycleStage" TEXT NOT NULL,
    "ResolvedAt" TEXT NULL,
    "AssigneeInvitationId" TEXT NULL,
    "WorkgroupId" TEXT NULL,
    "HelpRequested" INTEGER NOT NULL,
    "HelperUserId" TEXT NULL,
    "HelpRequesterUserId" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issues_details" PRIMARY KEY ("CommandId", "Id", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issues_details" (
    "OwnerUserId" TEXT NOT NULL,
    "Id" TEXT NOT NULL,
    "CreatorId" TEXT NULL,
    "AssigneeId" TEXT NULL,
    "RequesterId" TEXT NULL,
    "Title" TEXT NULL,
    "TitleCorrectionAvailable" INTEGER NOT NULL,
    "DescriptionText" TEXT NULL,
    "DescriptionRecordingUrl" TEXT NULL,
    "DescriptionRecordingAttachmentId" INTEGER NULL,
    "DescriptionTranscription" TEXT NULL,
    "DescriptionTranscriptionConfidence" REAL NULL,
    "DescriptionLastEditDate" TEXT NULL,
    "State" TEXT NOT NULL,
    "DueDate" TEXT NULL,
    "DelayDate" TEXT NULL,
    "InfiniteDelay" INTEGER NOT NULL,
    "CycleId" TEXT NULL,
    "Reminders" TEXT NULL,
    "ChecklistItems" TEXT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "LifecycleStage" TEXT NOT NULL,
    "ResolvedAt" TEXT NULL,
    "AssigneeInvitationId" TEXT NULL,
    "WorkgroupId" TEXT NULL,
    "HelpRequested" INTEGER NOT NULL,
    "HelperUserId" TEXT NULL,
    "HelpRequesterUserId" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issues_details" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_issues_lifecycle_monitor" (
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "CurrentList" TEXT NULL,
    "DueDate" TEXT NULL,
    "LifecycleStage" TEXT NOT NULL,
    "MovedToCurrentStageAt" TEXT NULL,
    "LastCheckDate" TEXT NULL,
    "NextStageTransitionDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_lifecycle_monitor" PRIMARY KEY ("IssueId", "OwnerUserId")
);

CREATE TABLE "view_issues_lists_assignations" (
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IsInitialized" INTEGER NOT NULL,
    "ListName" TEXT NULL,
    "ListAttachedAt" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_lists_assignations" PRIMARY KEY ("IssueId", "OwnerUserId")
);

CREATE TABLE "changelog_view_issues_lists_assignations" (
    "CommandId" INTEGER NOT NULL,
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "IsInitialized" INTEGER NOT NULL,
    "ListName" TEXT NULL,
    "ListAttachedAt" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issues_lists_assignations" PRIMARY KEY ("CommandId", "IssueId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issues_lists_assignations" (
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IsInitialized" INTEGER NOT NULL,
    "ListName" TEXT NULL,
    "ListAttachedAt" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issues_lists_assignations" PRIMARY KEY ("IssueId", "OwnerUserId")
);

CREATE TABLE "view_issues_management_modes" (
    "OwnerUserId" TEXT NOT NULL CONSTRAINT "PK_view_issues_management_modes" PRIMARY KEY,
    "Version" INTEGER NOT NULL,
    "CurrentManagementMode" TEXT NULL,
    "IsManagementModeChangePending" INTEGER NOT NULL,
    "PendingManagementMode" TEXT NULL
);

CREATE TABLE "view_issues_order_list" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ListName" TEXT NULL,
    "IssueId" TEXT NULL,
    "SortOrder" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_order_list" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "changelog_view_issues_order_list" (
    "CommandId" INTEGER NOT NULL,
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "ListName" TEXT NULL,
    "IssueId" TEXT NULL,
    "SortOrder" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issues_order_list" PRIMARY KEY ("CommandId", "Id", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issues_order_list" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ListName" TEXT NULL,
    "IssueId" TEXT NULL,
    "SortOrder" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issues_order_list" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_issues_overdue" (
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "IssueState" TEXT NOT NULL,
    "DueDate" TEXT NULL,
    "LastOverdueDueDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_overdue" PRIMARY KEY ("IssueId", "OwnerUserId")
);

CREATE TABLE "changelog_view_issues_overdue" (
    "CommandId" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "IssueState" TEXT NOT NULL,
    "DueDate" TEXT NULL,
    "LastOverdueDueDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_issues_overdue" PRIMARY KEY ("CommandId", "IssueId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_issues_overdue" (
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "IssueState" TEXT NOT NULL,
    "DueDate" TEXT NULL,
    "LastOverdueDueDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_issues_overdue" PRIMARY KEY ("IssueId", "OwnerUserId")
);

CREATE TABLE "view_issues_summaries" (
    "SummaryId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Status" TEXT NOT NULL,
    "Text" TEXT NULL,
    "IssueId" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issues_summaries" PRIMARY KEY ("SummaryId", "OwnerUserId")
);

CREATE TABLE "view_projects_details" (
    "OwnerUserId" TEXT NOT NULL,
    "ProjectId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "ParentIssueId" TEXT NULL,
    "SortOrder" INTEGER NOT NULL,
    "IsProjectClosed" INTEGER NOT NULL,
    "Title" TEXT NULL,
    "RequesterId" TEXT NULL,
    "AssigneeId" TEXT NULL,
    "PendingAssigneeId" TEXT NULL,
    "WorkgroupId" TEXT NULL,
    "IssueState" TEXT NOT NULL,
    "DueDate" TEXT NULL,
    "IsHelpRequested" INTEGER NOT NULL,
    "IsLocked" INTEGER NOT NULL,
    "IssueHasAssigneeInvitation" INTEGER NOT NULL,
    CONSTRAINT "PK_view_projects_details" PRIMARY KEY ("ProjectId", "IssueId", "OwnerUserId")
);

CREATE TABLE "view_projects_visibilities" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "ProjectId" TEXT NULL,
    "IsHidden" INTEGER NOT NULL,
    CONSTRAINT "PK_view_projects_visibilities" PRIMARY KEY ("ViewId", "OwnerUserId")
);

-- Attachments waiting for upload: read through EF (IssueAttachmentsUploadQueueView, owner stored as
-- UploaderId) and queued by 010 AttachmentsUploadQueueRepository.
CREATE TABLE "attachments_upload_queue" (
    "AttachmentId" TEXT NOT NULL,
    "UploaderId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "IssueCreatorId" TEXT NULL,
    "Name" TEXT NULL,
    "Extension" TEXT NULL,
    "Size" INTEGER NULL,
    "IsThumbnailAvailable" INTEGER NOT NULL DEFAULT 0,
    "AddToIssueAfterUpload" INTEGER NOT NULL DEFAULT 0,
    "Uploaded" INTEGER NOT NULL DEFAULT 0,
    "AttemptsCount" INTEGER NOT NULL DEFAULT 0,
    "CreatedAt" TEXT NULL,
    "LastPeekAt" TEXT NULL,
    "ProcessedAt" TEXT NULL,
    CONSTRAINT "PK_attachments_upload_queue" PRIMARY KEY ("AttachmentId", "UploaderId")
);

-- Attachments to copy to a cloned issue (010 AttachmentsDuplicationQueueRepository).
CREATE TABLE attachments_duplication_queue (
    TargetIssueId TEXT NOT NULL PRIMARY KEY,
    TargetIssueOwnerId TEXT NULL,
    SourceIssueId TEXT NULL,
    SourceIssueOwnerId TEXT NULL,
    AttachmentsMap TEXT NULL,
    Attempt INTEGER NOT NULL DEFAULT 0,
    LastPeekAt TEXT NULL
);
