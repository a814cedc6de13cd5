/*
 * Declares three typed tables. The first holds plan rows of user, curriculum, activity and module
 * IDs with their sort positions. The second is a test results view keyed by ResultID, and the
 * third a training records view that joins result, approval and file IDs with a date. Only
 * vwLessonPlan is added to the set on construction, and the vwLessonPlan property finds it again
 * by name.
 */
using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// A user's lesson plan, curriculum test results and the training records of a date range.
    /// </summary>
    public class dsLessonPlan : DataSet
    {
        public dsLessonPlan()
        {
            this.DataSetName = "dsLessonPlan";
            this.Tables.Add(new vwLessonPlanDataTable());
        }

        public vwLessonPlanDataTable vwLessonPlan
        {
            get { return (vwLessonPlanDataTable)this.Tables["vwLessonPlan"]; }
        }

        public class vwLessonPlanDataTable : TypedDataTable<vwLessonPlanRow>
        {
            /// <summary>
            /// Null stands where other tables pass an ID column; the row carries only the four IDs
            /// it links. ActivitySort and ModuleSort are stored values, and the table does no
            /// sorting itself.
            /// </summary>
            public vwLessonPlanDataTable()
                : base("vwLessonPlan", null,
                    "UserID", typeof(int), "CurriculumID", typeof(int), "ActivityID", typeof(int), "ModuleID", typeof(int),
                    "ActivitySort", typeof(int), "ModuleSort", typeof(int))
            {
            }
        }

        public class vwLessonPlanRow : TypedDataRow
        {
            public vwLessonPlanRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class CurriculumTestResultsViewDataTable : TypedDataTable<CurriculumTestResultsViewRow>
        {
            public CurriculumTestResultsViewDataTable()
                : base("CurriculumTestResultsView", "ResultID",
                    "ResultID", typeof(int), "UserID", typeof(int), "CurriculumID", typeof(int), "ActivitySort", typeof(int),
                    "ModuleSort", typeof(int))
            {
            }
        }

        public class CurriculumTestResultsViewRow : TypedDataRow
        {
            public CurriculumTestResultsViewRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class SessionResultsTrainingRecordsViewDataTable : TypedDataTable<SessionResultsTrainingRecordsViewRow>
        {
            public SessionResultsTrainingRecordsViewDataTable()
                : base("SessionResultsTrainingRecordsView", null,
                    "ResultID", typeof(int), "ApprovalID", typeof(int), "FileID", typeof(int), "UserID", typeof(int),
                    "ApplicableDate", typeof(DateTime))
            {
            }
        }

        public class SessionResultsTrainingRecordsViewRow : TypedDataRow
        {
            public SessionResultsTrainingRecordsViewRow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }
}
