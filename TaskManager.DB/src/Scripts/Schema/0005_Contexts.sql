-- Personal contexts and workgroup contexts with their issues.
-- Materialized views are the tables of the EF model that 010 MaterializedViewsContext builds from
-- the 010 DataAccess/Mappers configurations over the 011 view classes (read by the 011 queries
-- through IMaterializedViewsReadContext, written by the 013 projections); OwnerUserId is the
-- owner column added to every user-scoped view and joined to its key. Views that are events based
-- also have a changelog_ table (the key plus CommandId and ChangeReason; 013
-- MaterializedViewsChangelogEntitiesConfigurationBuilder, 010 LocalApplyCommandsChangelogQueryBuilder)
-- and a snapshot_ table (013 MaterializedViewsSnapshotEntitiesConfigurationBuilder, 010
-- LocalConsentedViewStateRestorationQueryBuilder).

CREATE TABLE "view_context_details" (
    "ContextId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Name" TEXT NULL,
    "PresetNum" INTEGER NOT NULL,
    "Color" TEXT NULL,
    "HasBeenUsed" INTEGER NOT NULL,
    "LastUsed" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_context_details" PRIMARY KEY ("ContextId", "OwnerUserId")
);

CREATE TABLE "view_context_issues" (
    "ContextId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_context_issues" PRIMARY KEY ("IssueId", "ContextId", "OwnerUserId")
);

CREATE TABLE "changelog_view_context_issues" (
    "CommandId" INTEGER NOT NULL,
    "ContextId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_context_issues" PRIMARY KEY ("CommandId", "IssueId", "ContextId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_context_issues" (
    "ContextId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_context_issues" PRIMARY KEY ("IssueId", "ContextId", "OwnerUserId")
);

CREATE TABLE "view_workgroup_context_details" (
    "WorkgroupContextId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NULL,
    "Name" TEXT NULL,
    "Color" TEXT NULL,
    "HasBeenUsed" INTEGER NOT NULL,
    "LastUsed" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroup_context_details" PRIMARY KEY ("WorkgroupContextId", "OwnerUserId")
);

CREATE TABLE "view_workgroup_context_issues" (
    "WorkgroupContextId" TEXT NOT NULL,
    "IssueId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroup_context_issues" PRIMARY KEY ("IssueId", "WorkgroupContextId", "OwnerUserId")
);
