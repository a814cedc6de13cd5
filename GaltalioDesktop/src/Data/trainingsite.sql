-- Schema of the training database (trainingsite.sqlite), read and written by the desktop data
-- managers, the SCORM runtime and the content installer. Dates are stored as UTC text.

CREATE TABLE Users (
    UserID INTEGER PRIMARY KEY AUTOINCREMENT,
    UserUID TEXT,
    LastName TEXT,
    FirstName TEXT,
    UserName TEXT,
    UserNumber TEXT,
    Password TEXT,
    Address TEXT,
    Address2 TEXT,
    City TEXT,
    State TEXT,
    Zip TEXT,
    OfficePhone TEXT,
    CellPhone TEXT,
    HomePhone TEXT,
    Department TEXT,
    Supervisor INTEGER,
    Status INTEGER DEFAULT 1,
    Note TEXT,
    HireDate DATETIME,
    CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
    UpdatedDate DATETIME,
    Deleted BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE Role (
    RoleID INTEGER PRIMARY KEY AUTOINCREMENT,
    RoleUID TEXT,
    Name TEXT,
    Description TEXT,
    CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

INSERT INTO Role (RoleUID, Name, Description) VALUES ('7c1e0b8e-5a52-4f0e-9d3b-2f6a1c4d8e01', 'Administrator', 'Administrator');

CREATE TABLE Permission (
    PermissionID INTEGER PRIMARY KEY AUTOINCREMENT,
    PermissionUID TEXT,
    UserID INTEGER,
    AssignorID INTEGER,
    RoleID INTEGER,
    CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Curriculum (
    CurriculumID INTEGER PRIMARY KEY AUTOINCREMENT,
    CurriculumUID TEXT,
    Name TEXT,
    Description TEXT,
    IsAssignable INTEGER
);

CREATE TABLE UserCurricula (
    UserCurriculaID INTEGER PRIMARY KEY AUTOINCREMENT,
    UserCurriculaUID TEXT,
    UserID INTEGER,
    CurriculumID INTEGER,
    AssignorID INTEGER
);

CREATE TABLE Activity (
    ActivityID INTEGER PRIMARY KEY AUTOINCREMENT,
    ActivityUID TEXT,
    Name TEXT,
    Description TEXT,
    Subject TEXT,
    Objectives TEXT,
    TeachingMethods TEXT,
    CourseMaterial TEXT,
    EvaluationMethod TEXT,
    EstimatedMinutesMin INTEGER,
    EstimatedMinutesMax INTEGER
);

CREATE TABLE CurriculumActivities (
    CurriculumActivityID INTEGER PRIMARY KEY AUTOINCREMENT,
    CurriculumActivityUID TEXT,
    CurriculumID INTEGER,
    ActivityID INTEGER,
    SortOrder INTEGER,
    Status INTEGER
);

CREATE TABLE ActivityModules (
    ActivityModuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    ActivityModuleUID TEXT,
    ActivityID INTEGER,
    ModuleID INTEGER,
    SortOrder INTEGER,
    Status INTEGER
);

CREATE TABLE Module (
    ModuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    ModuleUID TEXT,
    Name TEXT,
    Description TEXT,
    URL TEXT,
    Duration INTEGER,
    ExpirationDays INTEGER,
    SupervisorID INTEGER,
    ProductID INTEGER
);

CREATE TABLE ModuleProperties (
    PropertyID INTEGER PRIMARY KEY AUTOINCREMENT,
    PropertyUID TEXT,
    ModuleID INTEGER,
    TypeName TEXT,
    Name TEXT,
    Value TEXT
);

CREATE TABLE ModuleMedia (
    MediaID INTEGER PRIMARY KEY AUTOINCREMENT,
    MediaUID TEXT,
    ModuleID INTEGER,
    Name TEXT,
    Type TEXT,
    Size INTEGER,
    Data BLOB
);

CREATE TABLE Site (
    SiteID INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteUID TEXT,
    CompanyName TEXT,
    SiteName TEXT,
    MshaID TEXT,
    Address TEXT,
    Address2 TEXT,
    City TEXT,
    State TEXT,
    Zip TEXT,
    OfficePhone TEXT,
    Fax TEXT,
    Note TEXT,
    Status INTEGER,
    Deleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Product (
    ProductID INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductUID TEXT,
    Name TEXT,
    Description TEXT,
    Path TEXT,
    Version TEXT,
    License TEXT,
    Status INTEGER,
    Reportable INTEGER,
    Note TEXT,
    Updated DATETIME
);

CREATE TABLE TrainingRecords (
    RecordID INTEGER PRIMARY KEY AUTOINCREMENT,
    RecordUID TEXT,
    TraineeID INTEGER,
    CompetentPersonID INTEGER,
    Activity TEXT,
    Description TEXT,
    Location TEXT,
    Duration INTEGER,
    Score TEXT,
    CompletedDate DATETIME,
    CreatorID INTEGER
);

CREATE TABLE SCORMRTESession (
    SessionID INTEGER PRIMARY KEY AUTOINCREMENT,
    SessionUID TEXT,
    UserID INTEGER,
    CurriculumID INTEGER,
    ActivityID INTEGER,
    ModuleID INTEGER,
    IsComplete BOOLEAN NOT NULL DEFAULT 0,
    LessonStatus TEXT,
    XML TEXT,
    TimeSpent INTEGER,
    CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
    UpdatedDate DATETIME,
    CompletedDate DATETIME
);

CREATE TABLE SCORMLaunchHistory (
    LaunchID INTEGER PRIMARY KEY AUTOINCREMENT,
    LaunchUID TEXT,
    SessionID INTEGER,
    ElapsedTime INTEGER,
    SCORMElapsedTime TEXT
);

CREATE TABLE SessionResults (
    ResultID INTEGER PRIMARY KEY AUTOINCREMENT,
    ResultUID TEXT,
    UserID INTEGER,
    SupervisorID INTEGER,
    SessionID INTEGER,
    CurriculumID INTEGER,
    ActivityID INTEGER,
    ModuleID INTEGER,
    ModuleName TEXT,
    Score NUMERIC,
    MasteryScore NUMERIC,
    ElapsedTime INTEGER,
    SCORMElapsedTime TEXT,
    SCORMLessonStatus TEXT,
    Location TEXT,
    ApplicableDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE SessionApprovals (
    ApprovalID INTEGER PRIMARY KEY AUTOINCREMENT,
    ApprovalUID TEXT,
    ResultID INTEGER,
    CreditedTime INTEGER,
    ApproverID INTEGER,
    Status INTEGER
);

CREATE TABLE SessionFiles (
    FileID INTEGER PRIMARY KEY AUTOINCREMENT,
    FileUID TEXT,
    ResultID INTEGER,
    FileName TEXT,
    FilePath TEXT
);

CREATE TABLE SessionInteractions (
    InteractionID INTEGER PRIMARY KEY AUTOINCREMENT,
    InteractionUID TEXT,
    SessionResultID INTEGER,
    Interaction TEXT,
    CorrectResponse TEXT,
    UserResponse TEXT,
    InteractionTime TEXT,
    InteractionState TEXT,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE VIEW vwUsers AS
SELECT UserID, UserUID, LastName, FirstName, LastName || ', ' || FirstName AS FullName, UserName, UserNumber,
    Password, Address, Address2, City, State, Zip, OfficePhone, CellPhone, HomePhone, Department, Supervisor,
    Status, Note, datetime(HireDate,'localtime') AS HireDate, datetime(CreatedDate,'localtime') AS CreatedDate,
    datetime(UpdatedDate,'localtime') AS UpdatedDate, Deleted
FROM Users;

CREATE VIEW vwCurricula AS
SELECT CurriculumID, CurriculumUID, Name, Description, IsAssignable FROM Curriculum;

CREATE VIEW LessonPlanView AS
SELECT UC.UserID AS UserID, C.CurriculumID AS CurriculumID, C.Name AS CurriculumName, C.Description AS CurriculumDesc,
    A.ActivityID AS ActivityID, A.Name AS ActivityName, A.Description AS ActivityDesc, CA.SortOrder AS ActivitySort,
    M.ModuleID AS ModuleID, M.ModuleUID AS ModuleUID, M.Name AS ModuleName, M.Description AS ModuleDesc, M.URL AS URL,
    M.Duration AS Duration, AM.SortOrder AS ModuleSort,
    ifnull(P.Reportable,0) AS Reportable, P.License AS License, ifnull(P.Status,0) AS Status,
    S.LessonStatus AS LessonStatus, ifnull(S.TimeSpent,0) AS TimeSpent, datetime(S.CompletedDate,'localtime') AS CompletedDate,
    ifnull((SELECT SR.Score FROM SessionResults AS SR WHERE SR.UserID = UC.UserID AND SR.ModuleID = M.ModuleID
        ORDER BY SR.ResultID DESC LIMIT 1),0) AS Score
FROM UserCurricula AS UC
JOIN Curriculum AS C ON C.CurriculumID = UC.CurriculumID
JOIN CurriculumActivities AS CA ON CA.CurriculumID = C.CurriculumID
JOIN Activity AS A ON A.ActivityID = CA.ActivityID
JOIN ActivityModules AS AM ON AM.ActivityID = A.ActivityID
JOIN Module AS M ON M.ModuleID = AM.ModuleID
LEFT JOIN Product AS P ON P.ProductID = M.ProductID
LEFT JOIN SCORMRTESession AS S ON S.SessionID = (SELECT max(SessionID) FROM SCORMRTESession
    WHERE UserID = UC.UserID AND ModuleID = M.ModuleID)
WHERE M.ProductID IS NULL OR P.ProductID IS NOT NULL;

CREATE VIEW vwLessonPlan AS SELECT * FROM LessonPlanView;

CREATE VIEW CurriculumActivityView AS
SELECT CA.CurriculumActivityID, CA.CurriculumID, C.Name AS CurriculumName, CA.ActivityID, A.Name AS ActivityName,
    CA.SortOrder, CA.Status
FROM CurriculumActivities AS CA
JOIN Curriculum AS C ON C.CurriculumID = CA.CurriculumID
JOIN Activity AS A ON A.ActivityID = CA.ActivityID;

CREATE VIEW ActivityModuleView AS
SELECT AM.ActivityModuleID, AM.ActivityID, A.Name AS ActivityName, AM.ModuleID, M.Name AS ModuleName,
    AM.SortOrder, AM.Status
FROM ActivityModules AS AM
JOIN Activity AS A ON A.ActivityID = AM.ActivityID
JOIN Module AS M ON M.ModuleID = AM.ModuleID;

CREATE VIEW CurriculumTestResultsView AS
SELECT SR.ResultID, SR.UserID, SR.CurriculumID, C.Name AS CurriculumName, SR.ActivityID, A.Name AS ActivityName,
    SR.ModuleID, ifnull(M.Name, SR.ModuleName) AS ModuleName, ifnull(CA.SortOrder,0) AS ActivitySort,
    ifnull(AM.SortOrder,0) AS ModuleSort, SR.Score, SR.MasteryScore, SR.ElapsedTime, SR.SCORMLessonStatus,
    datetime(SR.ApplicableDate,'localtime') AS ApplicableDate
FROM SessionResults AS SR
LEFT JOIN Curriculum AS C ON C.CurriculumID = SR.CurriculumID
LEFT JOIN Activity AS A ON A.ActivityID = SR.ActivityID
LEFT JOIN Module AS M ON M.ModuleID = SR.ModuleID
LEFT JOIN CurriculumActivities AS CA ON CA.CurriculumID = SR.CurriculumID AND CA.ActivityID = SR.ActivityID
LEFT JOIN ActivityModules AS AM ON AM.ActivityID = SR.ActivityID AND AM.ModuleID = SR.ModuleID;

CREATE VIEW ApproveTrainingView AS
SELECT SR.ResultID, SR.UserID, U.LastName || ', ' || U.FirstName AS FullName, SR.SupervisorID, SR.ModuleName,
    SR.ElapsedTime, SR.Location, SR.SCORMLessonStatus, datetime(SR.ApplicableDate,'localtime') AS ApplicableDate
FROM SessionResults AS SR
JOIN Users AS U ON U.UserID = SR.UserID
WHERE NOT EXISTS (SELECT 1 FROM SessionApprovals AS SA WHERE SA.ResultID = SR.ResultID);

CREATE VIEW SessionResultsTrainingRecordsView AS
SELECT SR.ResultID, SA.ApprovalID, SF.FileID, SR.UserID, U.LastName || ', ' || U.FirstName AS FullName,
    SR.SupervisorID, SR.CurriculumID, SR.ActivityID, SR.ModuleID, SR.ModuleName, SR.Score, SR.ElapsedTime,
    SR.SCORMLessonStatus, SR.Location, SA.CreditedTime, SA.ApproverID, SA.Status, SF.FileName, SF.FilePath,
    datetime(SR.ApplicableDate,'localtime') AS ApplicableDate
FROM SessionResults AS SR
JOIN Users AS U ON U.UserID = SR.UserID
LEFT JOIN SessionApprovals AS SA ON SA.ResultID = SR.ResultID
LEFT JOIN SessionFiles AS SF ON SF.ResultID = SR.ResultID;

CREATE VIEW UserCombinedTrainingView AS
SELECT TR.TraineeID AS UserID, U.LastName || ', ' || U.FirstName AS UserFullName, TR.CompletedDate AS Date,
    TR.Activity AS Activity, TR.Description AS Description, CP.LastName || ', ' || CP.FirstName AS CompetentPerson,
    TR.Score AS Score, TR.Duration AS Duration
FROM TrainingRecords AS TR
JOIN Users AS U ON U.UserID = TR.TraineeID
LEFT JOIN Users AS CP ON CP.UserID = TR.CompetentPersonID
UNION ALL
SELECT SR.UserID, U.LastName || ', ' || U.FirstName, SR.ApplicableDate, ifnull(A.Name, SR.ModuleName),
    ifnull(M.Name, SR.ModuleName), SV.LastName || ', ' || SV.FirstName, CAST(SR.Score AS TEXT), SR.ElapsedTime
FROM SessionResults AS SR
JOIN Users AS U ON U.UserID = SR.UserID
LEFT JOIN Activity AS A ON A.ActivityID = SR.ActivityID
LEFT JOIN Module AS M ON M.ModuleID = SR.ModuleID
LEFT JOIN Users AS SV ON SV.UserID = SR.SupervisorID;

CREATE VIEW PrintCertView AS
SELECT SR.ResultID, SR.UserID, U.LastName || ', ' || U.FirstName AS FullName, U.Department, C.Name AS CurriculumName,
    ifnull(M.Name, SR.ModuleName) AS ModuleName, SR.ElapsedTime AS TimeSpent, SR.Score, SR.SCORMLessonStatus,
    SR.ApplicableDate AS Date, ifnull(P.Reportable,0) AS Reportable
FROM SessionResults AS SR
JOIN Users AS U ON U.UserID = SR.UserID
LEFT JOIN Curriculum AS C ON C.CurriculumID = SR.CurriculumID
LEFT JOIN Module AS M ON M.ModuleID = SR.ModuleID
LEFT JOIN Product AS P ON P.ProductID = M.ProductID
WHERE SR.SCORMLessonStatus IN ('passed', 'completed');
