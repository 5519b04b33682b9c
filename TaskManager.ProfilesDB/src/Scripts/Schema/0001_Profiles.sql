-- The profiles database: one row per signed-in account (010 UserProfilesStore), the application
-- schema version, queued log shipments and queued profile removals.
CREATE TABLE profiles (
    UserId TEXT NOT NULL PRIMARY KEY,
    DisplayName TEXT NULL,
    ConnectionString TEXT NULL,
    BasePath TEXT NULL,
    AccessToken TEXT NULL,
    RefreshToken TEXT NULL,
    TokenType TEXT NULL,
    ExpiresAt DATETIME NULL,
    IsCurrent INTEGER NOT NULL DEFAULT 0,
    IsInitialized INTEGER NOT NULL DEFAULT 0,
    HasSchemaUpgraded INTEGER NOT NULL DEFAULT 0,
    HasPassword INTEGER NOT NULL DEFAULT 0,
    HasSynchronizationEnabled INTEGER NOT NULL DEFAULT 1,
    RebuildViews INTEGER NOT NULL DEFAULT 0,
    GeneratorId INTEGER NOT NULL DEFAULT 0,
    CreatedAt DATETIME NULL,
    InstanceId TEXT NULL,
    LastMergeDate DATETIME NULL
);

CREATE TABLE application_schema (
    Version TEXT NOT NULL
);

CREATE TABLE logs_shipment (
    Id INTEGER NOT NULL PRIMARY KEY,
    UserId TEXT NOT NULL,
    PackagePath TEXT NOT NULL,
    AttemptsCount INTEGER NOT NULL DEFAULT 0,
    LastPeekAt DATETIME NULL
);

CREATE TABLE profiles_destruction_requests (
    RequestId INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId TEXT NOT NULL
);
