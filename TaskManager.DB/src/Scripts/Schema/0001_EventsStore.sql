-- Events store of the local database: stream heads and their events (019 EventsStream through
-- 010 DefaultLocalEventStreamMapper: "events_streams"/"events"; 013 CommittedEventsStreamHeadsRepository,
-- CommandEventsReversalQueryBuilder, UserUncommittedCommandsQueue; 010 EventsStreamsVersionsCommitter,
-- DomainArchiving), the queue of stored events waiting for dispatch (010 SqliteUserScopedEventsQueue,
-- SqlJobsModule) and the queue of archived events to remove (010 ArchivedEventsRemovalQueue).

CREATE TABLE events_streams (
    OwnerUserId TEXT NOT NULL,
    StreamName TEXT NOT NULL,
    StreamId TEXT NOT NULL,
    TypeDescriptor TEXT NULL,
    Version INTEGER NOT NULL DEFAULT 0,
    CommittedVersion INTEGER NOT NULL DEFAULT 0,
    InitialVersion INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (OwnerUserId, StreamName, StreamId)
);

CREATE TABLE events (
    OwnerUserId TEXT NOT NULL,
    StreamId TEXT NOT NULL,
    EventId INTEGER NOT NULL,
    EventName TEXT NOT NULL,
    Data TEXT NULL,
    CommandId INTEGER NOT NULL,
    StreamUnmutatedVersion INTEGER NOT NULL,
    StreamMutatedVersion INTEGER NOT NULL,
    PRIMARY KEY (OwnerUserId, StreamId, EventId)
);

-- Commands are matched to their events by CommandId (uncommitted commands peek, reversal).
CREATE INDEX IX_events_CommandId ON events (CommandId);

CREATE TABLE events_queue (
    Id INTEGER NOT NULL PRIMARY KEY,
    EventName TEXT NOT NULL,
    Data TEXT NULL,
    UserId TEXT NOT NULL,
    AttemptsCount INTEGER NOT NULL DEFAULT 0,
    LastPeekAt TEXT NULL,
    ProcessedAt TEXT NULL
);

CREATE TABLE events_archived_events_removal_queue (
    RowId INTEGER PRIMARY KEY AUTOINCREMENT,
    OwnerUserId TEXT NOT NULL,
    StreamId TEXT NOT NULL,
    ArchivedVersion INTEGER NOT NULL,
    ArchivingEventId INTEGER NOT NULL
);
