/*
 * Declares typed tables for session results and the approvals, files and interactions that refer
 * back to a result by ID, plus a view keyed by result. Only SessionInteractions is added to the
 * set on construction. Result, approval and file rows expose typed properties over TypedDataRow's
 * Get, and result rows also offer null checks for the curriculum and activity IDs.
 */
using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Session results with their approvals, files and interactions, and the results awaiting
    /// approval.
    /// </summary>
    public class dsSession : DataSet
    {
        public dsSession()
        {
            this.DataSetName = "dsSession";
            this.Tables.Add(new SessionInteractionsDataTable());
        }

        public class SessionResultsDataTable : TypedDataTable<SessionResultsRow>
        {
            /// <summary>
            /// ModuleName is stored as text rather than as a module ID; ElapsedTime is a plain int
            /// column.
            /// </summary>
            public SessionResultsDataTable()
                : base("SessionResults", "ResultID",
                    "ResultID", typeof(int), "UserID", typeof(int), "SupervisorID", typeof(int), "CurriculumID", typeof(int),
                    "ActivityID", typeof(int), "ModuleName", typeof(string), "ElapsedTime", typeof(int), "Location", typeof(string),
                    "ApplicableDate", typeof(DateTime))
            {
            }
        }

        public class SessionResultsRow : TypedDataRow
        {
            public SessionResultsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int ResultID { get { return Get<int>("ResultID"); } set { this["ResultID"] = value; } }
            public int UserID { get { return Get<int>("UserID"); } set { this["UserID"] = value; } }
            public int SupervisorID { get { return Get<int>("SupervisorID"); } set { this["SupervisorID"] = value; } }
            public int CurriculumID { get { return Get<int>("CurriculumID"); } set { this["CurriculumID"] = value; } }
            public int ActivityID { get { return Get<int>("ActivityID"); } set { this["ActivityID"] = value; } }
            public string ModuleName { get { return Get<string>("ModuleName"); } set { this["ModuleName"] = value; } }
            public int ElapsedTime { get { return Get<int>("ElapsedTime"); } set { this["ElapsedTime"] = value; } }
            public string Location { get { return Get<string>("Location"); } set { this["Location"] = value; } }
            public DateTime ApplicableDate { get { return Get<DateTime>("ApplicableDate"); } set { this["ApplicableDate"] = value; } }

            /// <summary>
            /// Check this before reading CurriculumID: the column may hold DBNull, which an int
            /// property cannot express. A false return means the cell holds a real number.
            /// </summary>
            public bool IsCurriculumIDNull()
            {
                return this.IsNull("CurriculumID");
            }

            /// <summary>
            /// Same check for ActivityID; call it before the ActivityID property for the same
            /// reason.
            /// </summary>
            public bool IsActivityIDNull()
            {
                return this.IsNull("ActivityID");
            }
        }

        public class SessionApprovalsDataTable : TypedDataTable<SessionApprovalsRow>
        {
            /// <summary>
            /// An approval points at its result through ResultID and records CreditedTime as its
            /// own int; nothing here ties it to the result's ElapsedTime.
            /// </summary>
            public SessionApprovalsDataTable()
                : base("SessionApprovals", "ApprovalID",
                    "ApprovalID", typeof(int), "ResultID", typeof(int), "CreditedTime", typeof(int), "ApproverID", typeof(int),
                    "Status", typeof(int), "ApplicableDate", typeof(DateTime))
            {
            }
        }

        public class SessionApprovalsRow : TypedDataRow
        {
            public SessionApprovalsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int ResultID { get { return Get<int>("ResultID"); } set { this["ResultID"] = value; } }
            public int CreditedTime { get { return Get<int>("CreditedTime"); } set { this["CreditedTime"] = value; } }
            public int ApproverID { get { return Get<int>("ApproverID"); } set { this["ApproverID"] = value; } }
            public int Status { get { return Get<int>("Status"); } set { this["Status"] = value; } }
            public DateTime ApplicableDate { get { return Get<DateTime>("ApplicableDate"); } set { this["ApplicableDate"] = value; } }
        }

        public class SessionFilesDataTable : TypedDataTable<SessionFilesRow>
        {
            /// <summary>
            /// Files belong to a result through ResultID; FileName and FilePath are stored
            /// separately as two strings.
            /// </summary>
            public SessionFilesDataTable()
                : base("SessionFiles", "FileID",
                    "FileID", typeof(int), "ResultID", typeof(int), "FileName", typeof(string), "FilePath", typeof(string))
            {
            }
        }

        public class SessionFilesRow : TypedDataRow
        {
            public SessionFilesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int ResultID { get { return Get<int>("ResultID"); } set { this["ResultID"] = value; } }
            public string FileName { get { return Get<string>("FileName"); } set { this["FileName"] = value; } }
            public string FilePath { get { return Get<string>("FilePath"); } set { this["FilePath"] = value; } }
        }

        public class ApproveTrainingViewDataTable : TypedDataTable<ApproveTrainingViewRow>
        {
            /// <summary>
            /// Keyed by ResultID, this view adds the user's FullName and SCORMLessonStatus as text
            /// alongside the result columns.
            /// </summary>
            public ApproveTrainingViewDataTable()
                : base("ApproveTrainingView", "ResultID",
                    "ResultID", typeof(int), "UserID", typeof(int), "FullName", typeof(string), "SupervisorID", typeof(int),
                    "ModuleName", typeof(string), "ElapsedTime", typeof(int), "Location", typeof(string),
                    "SCORMLessonStatus", typeof(string), "ApplicableDate", typeof(DateTime))
            {
            }
        }

        public class ApproveTrainingViewRow : TypedDataRow
        {
            public ApproveTrainingViewRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class SessionInteractionsDataTable : TypedDataTable<SessionInteractionsRow>
        {
            /// <summary>
            /// Unlike the other tables, the IDs here are long: InteractionID, SessionResultID and
            /// InteractionState, while InteractionTime is kept as a string.
            /// </summary>
            public SessionInteractionsDataTable()
                : base("SessionInteractions", "InteractionID",
                    "InteractionID", typeof(long), "InteractionUID", typeof(string), "SessionResultID", typeof(long),
                    "Interaction", typeof(string), "CorrectResponse", typeof(string), "UserResponse", typeof(string),
                    "InteractionTime", typeof(string), "InteractionState", typeof(long), "CreatedDate", typeof(DateTime))
            {
                // New rows get InteractionID from the DataColumn counter instead of from the
                // caller. With the default seed 0 and step 1, the first three rows added to an
                // empty table get 0, 1 and 2.
                this.Columns["InteractionID"].AutoIncrement = true;
            }
        }

        /// <summary>
        /// No typed accessors; the long columns come back boxed as long, so reading them as int
        /// needs a conversion, not a cast.
        /// </summary>
        public class SessionInteractionsRow : TypedDataRow
        {
            public SessionInteractionsRow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }
}
