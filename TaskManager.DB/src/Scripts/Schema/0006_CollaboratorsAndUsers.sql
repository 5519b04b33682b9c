-- Collaborators, contacts and users: collaborators and their popularity, converted collaborators,
-- aliases, devices, settings, entitlements, removal requests and engagement.
-- Materialized views are the tables of the EF model that 010 MaterializedViewsContext builds from
-- the 010 DataAccess/Mappers configurations over the 011 view classes (read by the 011 queries
-- through IMaterializedViewsReadContext, written by the 013 projections); OwnerUserId is the
-- owner column added to every user-scoped view and joined to its key. Views that are events based
-- also have a changelog_ table (the key plus CommandId and ChangeReason; 013
-- MaterializedViewsChangelogEntitiesConfigurationBuilder, 010 LocalApplyCommandsChangelogQueryBuilder)
-- and a snapshot_ table (013 MaterializedViewsSnapshotEntitiesConfigurationBuilder, 010
-- LocalConsentedViewStateRestorationQueryBuilder).

CREATE TABLE "user_engagement_notifications_send_log" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_user_engagement_notifications_send_log" PRIMARY KEY AUTOINCREMENT,
    "OwnerUserId" TEXT NULL,
    "NotificationDate" TEXT NOT NULL,
    "MessageId" TEXT NULL
);

CREATE TABLE "view_collaborator_converted_notifications" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "CollaboratorId" TEXT NULL,
    "CollaboratorDisplayName" TEXT NULL,
    "SeenAt" TEXT NULL,
    "DismissedAt" TEXT NULL,
    "CollaboratorIsRemoved" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_collaborator_converted_notifications" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "changelog_view_collaborator_converted_notifications" (
    "CommandId" INTEGER NOT NULL,
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "CollaboratorId" TEXT NULL,
    "CollaboratorDisplayName" TEXT NULL,
    "SeenAt" TEXT NULL,
    "DismissedAt" TEXT NULL,
    "CollaboratorIsRemoved" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_collaborator_converted_notifications" PRIMARY KEY ("CommandId", "Id", "OwnerUserId")
);

CREATE TABLE "snapshot_view_collaborator_converted_notifications" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "CollaboratorId" TEXT NULL,
    "CollaboratorDisplayName" TEXT NULL,
    "SeenAt" TEXT NULL,
    "DismissedAt" TEXT NULL,
    "CollaboratorIsRemoved" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_collaborator_converted_notifications" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_collaborators" (
    "OwnerUserId" TEXT NOT NULL,
    "CollaboratorId" TEXT NOT NULL,
    "UserId" TEXT NULL,
    "DisplayName" TEXT NULL,
    "OriginalDisplayName" TEXT NULL,
    "ShortName" TEXT NULL,
    "AvatarPath" TEXT NULL,
    "EmailAddress" TEXT NULL,
    "IsVirtualUser" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    "AvatarVariant" TEXT NULL,
    "IsConverted" INTEGER NOT NULL,
    "WasInvited" INTEGER NOT NULL,
    "InvitationProposalSnoozedAt" TEXT NULL,
    "IsVerified" INTEGER NOT NULL,
    "AdditionalEmails" TEXT NULL,
    "IsRemoved" INTEGER NOT NULL,
    "IsDeleted" INTEGER NOT NULL,
    "EditorUserId" TEXT NULL,
    CONSTRAINT "PK_view_collaborators" PRIMARY KEY ("CollaboratorId", "OwnerUserId")
);

CREATE TABLE "view_collaborators_popularity_rank" (
    "OwnerUserId" TEXT NOT NULL,
    "UserId" TEXT NOT NULL,
    "LastUsageDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_collaborators_popularity_rank" PRIMARY KEY ("UserId", "OwnerUserId")
);

CREATE TABLE "view_ignored_issues_collaborators" (
    "CollaboratorUserId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_ignored_issues_collaborators" PRIMARY KEY ("CollaboratorUserId", "OwnerUserId")
);

CREATE TABLE "changelog_view_ignored_issues_collaborators" (
    "CommandId" INTEGER NOT NULL,
    "CollaboratorUserId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_ignored_issues_collaborators" PRIMARY KEY ("CommandId", "CollaboratorUserId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_ignored_issues_collaborators" (
    "CollaboratorUserId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_ignored_issues_collaborators" PRIMARY KEY ("CollaboratorUserId", "OwnerUserId")
);

CREATE TABLE "view_requesters_popularity_rank" (
    "OwnerUserId" TEXT NOT NULL,
    "UserId" TEXT NOT NULL,
    "LastUsageDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_requesters_popularity_rank" PRIMARY KEY ("UserId", "OwnerUserId")
);

CREATE TABLE "view_scheduled_user_engagement_notifications" (
    "OwnerUserId" TEXT NOT NULL,
    "NotificationDate" TEXT NOT NULL,
    "Channel" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "MessageReference" TEXT NULL,
    "MessageVariant" TEXT NULL,
    "Category" TEXT NULL,
    "DismissedAt" TEXT NULL,
    "RemovedAt" TEXT NULL,
    CONSTRAINT "PK_view_scheduled_user_engagement_notifications" PRIMARY KEY ("OwnerUserId", "NotificationDate", "Channel")
);

CREATE TABLE "view_used_aliases" (
    "Alias" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "CollaboratorUserId" TEXT NULL,
    CONSTRAINT "PK_view_used_aliases" PRIMARY KEY ("Alias", "OwnerUserId")
);

CREATE TABLE "view_user_email_confirmation_reminder_dismissed" (
    "OwnerUserId" TEXT NOT NULL CONSTRAINT "PK_view_user_email_confirmation_reminder_dismissed" PRIMARY KEY,
    "Version" INTEGER NOT NULL
);

CREATE TABLE "view_user_engagement_prompt" (
    "OwnerUserId" TEXT NOT NULL CONSTRAINT "PK_view_user_engagement_prompt" PRIMARY KEY,
    "Version" INTEGER NOT NULL,
    "LastActivityDate" TEXT NOT NULL,
    "PromptDate" TEXT NULL,
    "PromptRecalculatedAt" TEXT NULL,
    "IsEnabled" INTEGER NOT NULL,
    "SnoozeUntil" TEXT NULL
);

CREATE TABLE "view_user_entitlements" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "Expires" TEXT NULL,
    "GracePeriodExpires" TEXT NULL,
    "ProductId" TEXT NULL,
    "UnsubscribeDetectedAt" TEXT NULL,
    CONSTRAINT "PK_view_user_entitlements" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_user_removal_requests" (
    "RequestId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "UserId" TEXT NULL,
    "RequestedAt" TEXT NOT NULL,
    "AcknowledgedAt" TEXT NULL,
    "AcceptedAt" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_user_removal_requests" PRIMARY KEY ("RequestId", "OwnerUserId")
);

CREATE TABLE "view_users_aliases" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Alias" TEXT NULL,
    "UserId" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_users_aliases" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_users_devices" (
    "DeviceCategory" TEXT NOT NULL,
    "ClientType" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "UserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_users_devices" PRIMARY KEY ("UserId", "DeviceCategory", "ClientType", "OwnerUserId")
);

CREATE TABLE "view_users_known_languages" (
    "UserId" TEXT NOT NULL,
    "Language" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "LastUsed" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_users_known_languages" PRIMARY KEY ("UserId", "Language", "OwnerUserId")
);

CREATE TABLE "view_users_settings" (
    "UserId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "TimeZone" TEXT NULL,
    "Version" INTEGER NOT NULL,
    "TimeZoneWindows" TEXT NULL,
    "AiIssueEmojiFeature" INTEGER NULL,
    CONSTRAINT "PK_view_users_settings" PRIMARY KEY ("UserId", "OwnerUserId")
);

-- Invitations sent by a user (EF UsersInvitationsContext, UserInvitation).
CREATE TABLE "users_invitations" (
    "SenderId" TEXT NOT NULL,
    "Email" TEXT NOT NULL,
    "InvitedAt" TEXT NULL,
    "LastPeekAt" TEXT NULL,
    CONSTRAINT "PK_users_invitations" PRIMARY KEY ("SenderId", "Email")
);

-- User and workgroup avatars waiting for upload (013 UploadAvatarsQueue).
CREATE TABLE avatars_upload_queue (
    Id INTEGER NOT NULL PRIMARY KEY,
    FileName TEXT NOT NULL,
    UserId TEXT NOT NULL,
    WorkgroupId TEXT NULL
);
