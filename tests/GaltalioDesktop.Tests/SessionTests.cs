/*
 * Checks training records. A saved session result waits in the approval view, and an approval and
 * a file attach to it. The records view reads them by date range, and DDM_DeleteTrainingRecord
 * removes the record together with its approval and file. SaveRecord creates a new user and one
 * result on each call.
 */
using System;
using System.Data;
using Galtalio.Desktop.Data;
using Xunit;

public class SessionTests
{
    readonly DesktopDataMgrSqlite mgr = new DesktopDataMgrSqlite { SqlConnectionString = "data source=" + TrainingDatabase.Create() };

    int SaveRecord(DateTime date)
    {
        dsUsers.vwUsersRow user = new dsUsers().vwUsers.NewvwUsersRow();
        user.UserID = -1;
        user.LastName = "Lee";
        mgr.DDM_UserAction(user);
        dsSession.SessionResultsRow result = (dsSession.SessionResultsRow)new dsSession.SessionResultsDataTable().NewRow();
        result.UserID = user.UserID;
        result.ModuleName = "Ladder basics";
        result.ElapsedTime = 30;
        result.Location = "North pit";
        result.ApplicableDate = date;
        mgr.DDM_SaveSessionResult(result);
        // ResultID is read after the save, so DDM_SaveSessionResult must fill it in.
        return result.ResultID;
    }

    [Fact]
    public void ApprovedRecordWithFileLeavesTheApprovalViewAndIsDeleted()
    {
        DateTime date = new DateTime(2026, 3, 15, 10, 0, 0);
        int resultID = SaveRecord(date);
        dsSession.ApproveTrainingViewDataTable pending = new dsSession.ApproveTrainingViewDataTable();
        mgr.DDM_FetchApproveTrainingView(pending);
        // Before approval, the new result is the first pending row.
        Assert.Equal(resultID, pending[0]["ResultID"]);

        dsSession.SessionApprovalsRow approval = (dsSession.SessionApprovalsRow)new dsSession.SessionApprovalsDataTable().NewRow();
        approval.ResultID = resultID;
        approval.CreditedTime = 25;
        approval.Status = 1;
        // The approval gets the following day, so the record view's date below can be told apart
        // from the result's.
        approval.ApplicableDate = date.AddDays(1);
        mgr.DDM_SaveSessionApproval(approval);
        dsSession.SessionFilesRow file = (dsSession.SessionFilesRow)new dsSession.SessionFilesDataTable().NewRow();
        file.ResultID = resultID;
        file.FileName = "card.pdf";
        file.FilePath = "files/card.pdf";
        mgr.DDM_SaveSessionFile(file);

        pending = new dsSession.ApproveTrainingViewDataTable();
        mgr.DDM_FetchApproveTrainingView(pending);
        // Once an approval is saved, the result no longer counts as pending.
        Assert.Equal(0, pending.Rows.Count);
        dsLessonPlan.SessionResultsTrainingRecordsViewDataTable records = Records(date, date.AddDays(2));
        DataRow record = records[0];
        // The view shows the approval's date, one day after the result's.
        Assert.Equal(date.AddDays(1), record["ApplicableDate"]);
        Assert.Equal("card.pdf", record["FileName"]);

        // The approval and file IDs come from the view row, so the delete targets exactly the rows
        // linked to this record.
        mgr.DDM_DeleteTrainingRecord(resultID, (int)record["ApprovalID"], (int)record["FileID"]);
        Assert.Equal(0, Records(date, date.AddDays(2)).Rows.Count);
    }

    [Fact]
    public void TrainingRecordsAreSelectedFromStartToEnd()
    {
        SaveRecord(new DateTime(2026, 3, 15, 10, 0, 0));

        // The result's date lies inside the first range and before the start of the second.
        Assert.Equal(1, Records(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31)).Rows.Count);
        Assert.Equal(0, Records(new DateTime(2026, 4, 1), new DateTime(2026, 4, 30)).Rows.Count);
    }

    [Fact]
    public void RecordWithoutFileIsDeletedWithItsApproval()
    {
        int resultID = SaveRecord(DateTime.Now);
        dsSession.SessionApprovalsRow approval = (dsSession.SessionApprovalsRow)new dsSession.SessionApprovalsDataTable().NewRow();
        approval.ResultID = resultID;
        approval.ApplicableDate = DateTime.Now;
        mgr.DDM_SaveSessionApproval(approval);

        // Approval ID 1 is the first approval in the new database; null means there is no file to
        // delete.
        mgr.DDM_DeleteTrainingRecord(resultID, 1, null);
        // The window spans one day either side of now, covering the record saved just before.
        Assert.Equal(0, Records(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)).Rows.Count);
    }

    dsLessonPlan.SessionResultsTrainingRecordsViewDataTable Records(DateTime start, DateTime end)
    {
        dsLessonPlan.SessionResultsTrainingRecordsViewDataTable records = new dsLessonPlan.SessionResultsTrainingRecordsViewDataTable();
        mgr.DDM_FetchSessionResultsTrainingRecordsView(records, start, end);
        return records;
    }
}
