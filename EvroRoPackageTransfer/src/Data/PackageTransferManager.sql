-- Schema of PackageTransferManager.s3db, the transfer jobs kept by TransferManager (DataMgr.cs).
CREATE TABLE IF NOT EXISTS Package (
    PackageID INTEGER PRIMARY KEY AUTOINCREMENT,
    PackageUID TEXT NOT NULL,
    JobBITSUID TEXT,
    ProductUID TEXT,
    JobSource TEXT,
    JobState TEXT,
    JobName TEXT,
    JobProgress INTEGER,
    JobError TEXT,
    PackageType TEXT,
    PackageMetadata TEXT,
    PackageSourceBase TEXT,
    PackageSource TEXT,
    PackageDestinationBase TEXT,
    PackageDestination TEXT,
    CreatedDate DATETIME
);
