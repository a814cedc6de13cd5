-- Update client database (EvroRo.Update.Client.Data.DataMgr).
CREATE TABLE UpdateJob (
    JobID INTEGER PRIMARY KEY AUTOINCREMENT,
    JobUID TEXT NOT NULL,
    JobDownloadUID TEXT NULL,
    JobState TEXT NOT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE JobComponent (
    ComponentID INTEGER PRIMARY KEY AUTOINCREMENT,
    JobID INTEGER NOT NULL,
    ComponentUID TEXT NOT NULL,
    ComponentType TEXT NOT NULL,
    Name TEXT,
    SeqNum INTEGER,
    VersionA TEXT,
    VersionB TEXT,
    Path TEXT,
    ComponentState TEXT NOT NULL DEFAULT 'DOWNLOADQUEUED'
);

CREATE TABLE ComponentResource (
    ResourceID INTEGER PRIMARY KEY AUTOINCREMENT,
    ComponentID INTEGER NOT NULL,
    ResourceUID TEXT NOT NULL,
    ResourceType TEXT NOT NULL,
    BaseUrl TEXT,
    Filename TEXT,
    LocalFilename TEXT,
    Filesize INTEGER,
    SeqNum INTEGER,
    ResourceState TEXT NOT NULL DEFAULT 'DOWNLOADQUEUED'
);

CREATE TABLE ResourceBackup (
    BackupID INTEGER PRIMARY KEY AUTOINCREMENT,
    BackupUID TEXT NOT NULL,
    ResourceID INTEGER NOT NULL,
    Filename TEXT,
    InstallFolder TEXT,
    BackupFolder TEXT
);
