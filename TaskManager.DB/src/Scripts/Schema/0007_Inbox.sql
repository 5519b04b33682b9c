-- Inbox and notifications: inbox items, activity box, persistent notifications, received and
-- reminder notifications of issues, and the balloon notifications queue.
-- Materialized views are the tables of the EF model that 010 MaterializedViewsContext builds from
-- the 010 DataAccess/Mappers configurations over the 011 view classes (read by the 011 queries
-- through IMaterializedViewsReadContext, written by the 013 projections); OwnerUserId is the
-- owner column added to every user-scoped view and joined to its key. Views that are events based
-- also have a changelog_ table (the key plus CommandId and ChangeReason; 013
-- MaterializedViewsChangelogEntitiesConfigurationBuilder, 010 LocalApplyCommandsChangelogQueryBuilder)
-- and a snapshot_ table (013 MaterializedViewsSnapshotEntitiesConfigurationBuilder, 010
-- LocalConsentedViewStateRestorationQueryBuilder).

CREATE TABLE "view_inbox_item" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Category" TEXT NULL,
    "Subcategory" TEXT NULL,
    "IssueId" TEXT NULL,
    "AssigneeId" TEXT NULL,
    "RequesterId" TEXT NULL,
    "IsInitialized" INTEGER NULL,
    "InvitationId" TEXT NULL,
    "IsInvitationAttachedToIssue" INTEGER NULL,
    "CycleId" TEXT NULL,
    "CreatedAt" TEXT NULL,
    "DeletedAt" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_inbox_item" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_inbox_item_vnext" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Category" TEXT NULL,
    "Subcategory" TEXT NULL,
    "IssueId" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "Data" TEXT NULL,
    "InboxItemId" TEXT NULL,
    CONSTRAINT "PK_view_inbox_item_vnext" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_issue_received_notifications" (
    "OwnerUserId" TEXT NOT NULL,
    "Id" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "AssigneeInvitationId" TEXT NULL,
    "IssueTitle" TEXT NULL,
    "IssueReporterUserId" TEXT NULL,
    "DismissedAt" TEXT NULL,
    "IsActive" INTEGER NOT NULL,
    "ActivationId" TEXT NULL,
    "ActivatedAt" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_issue_received_notifications" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_issue_reminder_notifications" (
    "Id" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "IssueId" TEXT NULL,
    "ReminderDate" TEXT NOT NULL,
    "ActivatedAt" TEXT NULL,
    "DeactivatedAt" TEXT NULL,
    "ReminderSetAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "SeenAt" TEXT NULL,
    "RemovedAt" TEXT NULL,
    CONSTRAINT "PK_view_issue_reminder_notifications" PRIMARY KEY ("Id", "OwnerUserId")
);

CREATE TABLE "view_new_activity_box_item" (
    "NotificationId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ViewId" TEXT NULL,
    "Category" TEXT NULL,
    "Subcategory" TEXT NULL,
    "IssueId" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Data" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_new_activity_box_item" PRIMARY KEY ("NotificationId", "OwnerUserId")
);

CREATE TABLE "view_persistent_notifications" (
    "OwnerUserId" TEXT NOT NULL,
    "NotificationId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "NotificationType" TEXT NULL,
    CONSTRAINT "PK_view_persistent_notifications" PRIMARY KEY ("NotificationId", "OwnerUserId")
);

-- Balloon notifications waiting to be shown (013 DatabaseNotificationsQueue).
CREATE TABLE balloonNotifications_queue (
    Id INTEGER NOT NULL PRIMARY KEY,
    NotificationDataId TEXT NULL,
    NotificationType TEXT NOT NULL,
    Data TEXT NULL,
    CreatedAt TEXT NOT NULL
);
