-- Workgroups: groups, members, sections and their issues, pins and popularity.
-- Materialized views are the tables of the EF model that 010 MaterializedViewsContext builds from
-- the 010 DataAccess/Mappers configurations over the 011 view classes (read by the 011 queries
-- through IMaterializedViewsReadContext, written by the 013 projections); OwnerUserId is the
-- owner column added to every user-scoped view and joined to its key. Views that are events based
-- also have a changelog_ table (the key plus CommandId and ChangeReason; 013
-- MaterializedViewsChangelogEntitiesConfigurationBuilder, 010 LocalApplyCommandsChangelogQueryBuilder)
-- and a snapshot_ table (013 MaterializedViewsSnapshotEntitiesConfigurationBuilder, 010
-- LocalConsentedViewStateRestorationQueryBuilder).

CREATE TABLE "view_workgroup_issues" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NULL,
    "IssueId" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroup_issues" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "changelog_view_workgroup_issues" (
    "CommandId" INTEGER NOT NULL,
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "WorkgroupId" TEXT NULL,
    "IssueId" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_workgroup_issues" PRIMARY KEY ("CommandId", "ViewId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_workgroup_issues" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NULL,
    "IssueId" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_workgroup_issues" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_workgroup_members" (
    "WorkgroupId" TEXT NOT NULL,
    "MemberUserId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroup_members" PRIMARY KEY ("WorkgroupId", "MemberUserId", "OwnerUserId")
);

CREATE TABLE "changelog_view_workgroup_members" (
    "CommandId" INTEGER NOT NULL,
    "WorkgroupId" TEXT NOT NULL,
    "MemberUserId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_workgroup_members" PRIMARY KEY ("CommandId", "WorkgroupId", "MemberUserId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_workgroup_members" (
    "WorkgroupId" TEXT NOT NULL,
    "MemberUserId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_workgroup_members" PRIMARY KEY ("WorkgroupId", "MemberUserId", "OwnerUserId")
);

CREATE TABLE "view_workgroup_pins" (
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NOT NULL,
    "PinnedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroup_pins" PRIMARY KEY ("WorkgroupId", "OwnerUserId")
);

CREATE TABLE "view_workgroup_section_issue_assignation" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NULL,
    "IssueId" TEXT NULL,
    "SectionId" TEXT NULL,
    "AttachedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroup_section_issue_assignation" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "changelog_view_workgroup_section_issue_assignation" (
    "CommandId" INTEGER NOT NULL,
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "WorkgroupId" TEXT NULL,
    "IssueId" TEXT NULL,
    "SectionId" TEXT NULL,
    "AttachedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_workgroup_section_issue_assignation" PRIMARY KEY ("CommandId", "ViewId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_workgroup_section_issue_assignation" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NULL,
    "IssueId" TEXT NULL,
    "SectionId" TEXT NULL,
    "AttachedAt" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_workgroup_section_issue_assignation" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_workgroup_sections" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NULL,
    "SectionId" TEXT NULL,
    "IssuesListName" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Name" TEXT NULL,
    "Order" INTEGER NOT NULL,
    "IsEditable" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroup_sections" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "changelog_view_workgroup_sections" (
    "CommandId" INTEGER NOT NULL,
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "WorkgroupId" TEXT NULL,
    "SectionId" TEXT NULL,
    "IssuesListName" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Name" TEXT NULL,
    "Order" INTEGER NOT NULL,
    "IsEditable" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_workgroup_sections" PRIMARY KEY ("CommandId", "ViewId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_workgroup_sections" (
    "ViewId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NULL,
    "SectionId" TEXT NULL,
    "IssuesListName" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "Name" TEXT NULL,
    "Order" INTEGER NOT NULL,
    "IsEditable" INTEGER NOT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_workgroup_sections" PRIMARY KEY ("ViewId", "OwnerUserId")
);

CREATE TABLE "view_workgroups" (
    "WorkgroupId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ActiveSectionId" TEXT NULL,
    "CompletedSectionId" TEXT NULL,
    "AvatarColor" TEXT NULL,
    "AvatarPath" TEXT NULL,
    CONSTRAINT "PK_view_workgroups" PRIMARY KEY ("WorkgroupId", "OwnerUserId")
);

CREATE TABLE "changelog_view_workgroups" (
    "CommandId" INTEGER NOT NULL,
    "WorkgroupId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "Version" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ActiveSectionId" TEXT NULL,
    "CompletedSectionId" TEXT NULL,
    "AvatarColor" TEXT NULL,
    "AvatarPath" TEXT NULL,
    CONSTRAINT "PK_changelog_view_workgroups" PRIMARY KEY ("CommandId", "WorkgroupId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_workgroups" (
    "WorkgroupId" TEXT NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "Version" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ActiveSectionId" TEXT NULL,
    "CompletedSectionId" TEXT NULL,
    "AvatarColor" TEXT NULL,
    "AvatarPath" TEXT NULL,
    CONSTRAINT "PK_snapshot_view_workgroups" PRIMARY KEY ("WorkgroupId", "OwnerUserId")
);

CREATE TABLE "view_workgroups_popularity_rank" (
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NOT NULL,
    "LastUsageDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_view_workgroups_popularity_rank" PRIMARY KEY ("WorkgroupId", "OwnerUserId")
);

CREATE TABLE "changelog_view_workgroups_popularity_rank" (
    "CommandId" INTEGER NOT NULL,
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NOT NULL,
    "ChangeReason" TEXT NULL,
    "LastUsageDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_changelog_view_workgroups_popularity_rank" PRIMARY KEY ("CommandId", "WorkgroupId", "OwnerUserId")
);

CREATE TABLE "snapshot_view_workgroups_popularity_rank" (
    "OwnerUserId" TEXT NOT NULL,
    "WorkgroupId" TEXT NOT NULL,
    "LastUsageDate" TEXT NULL,
    "Version" INTEGER NOT NULL,
    CONSTRAINT "PK_snapshot_view_workgroups_popularity_rank" PRIMARY KEY ("WorkgroupId", "OwnerUserId")
);
