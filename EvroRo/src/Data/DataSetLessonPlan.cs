/*
 * Typed tables and rows for the training viewer, each declared as a class nested in one DataSet.
 * Each table class passes TypedDataTable its table name, a second argument and then its columns as
 * name and type pairs, and the matching row class reads those columns by name through Get. Most
 * rows are read-only views, and only ModulesRow lets callers rewrite some values (Name, Width and
 * Height). The column names in each constructor must match, letter for letter, the names the row
 * properties read, or the lookup fails at run time.
 */
using System;
using System.Data;
using Galtalio.Desktop.Data;
using Galtalio.Services.Content.Providable;

namespace EvroRo.Data
{
    /// <summary>
    /// Typed tables of the training viewer: a user's lesson plan, the modules with their sizes,
    /// training records, the combined training report and the certificates to print.
    /// </summary>
    public class DataSetLessonPlan : DataSet
    {
        /// <summary>
        /// One row per module in a user's lesson plan. It joins curriculum, activity and module
        /// columns with that user's progress on the module: LessonStatus, TimeSpent, CompletedDate
        /// and Score.
        /// </summary>
        public class LessonPlanViewDataTable : TypedDataTable<LessonPlanViewRow>
        {
            /// <summary>
            /// ActivitySort and ModuleSort are loaded but have no row property, so they can only be
            /// read by column name. License and Status are read only through the enum properties
            /// below, not as raw values.
            /// </summary>
            public LessonPlanViewDataTable()
                : base("LessonPlanView", null,
                    "UserID", typeof(int), "CurriculumID", typeof(int), "CurriculumName", typeof(string), "CurriculumDesc", typeof(string),
                    "ActivityID", typeof(int), "ActivityName", typeof(string), "ActivityDesc", typeof(string), "ActivitySort", typeof(int),
                    "ModuleID", typeof(int), "ModuleUID", typeof(string), "ModuleName", typeof(string), "ModuleDesc", typeof(string),
                    "URL", typeof(string), "Duration", typeof(int), "ModuleSort", typeof(int), "Reportable", typeof(int),
                    "License", typeof(string), "Status", typeof(int), "LessonStatus", typeof(string), "TimeSpent", typeof(int),
                    "CompletedDate", typeof(DateTime), "Score", typeof(double))
            {
            }
        }

        public class LessonPlanViewRow : TypedDataRow
        {
            public LessonPlanViewRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int UserID { get { return Get<int>("UserID"); } }
            public int CurriculumID { get { return Get<int>("CurriculumID"); } }
            public string CurriculumName { get { return Get<string>("CurriculumName"); } }
            public string CurriculumDesc { get { return Get<string>("CurriculumDesc"); } }
            public int ActivityID { get { return Get<int>("ActivityID"); } }
            public string ActivityName { get { return Get<string>("ActivityName"); } }
            public string ActivityDesc { get { return Get<string>("ActivityDesc"); } }
            public int ModuleID { get { return Get<int>("ModuleID"); } }
            public string ModuleUID { get { return Get<string>("ModuleUID"); } }
            public string ModuleName { get { return Get<string>("ModuleName"); } }
            public string ModuleDesc { get { return Get<string>("ModuleDesc"); } }
            public string URL { get { return Get<string>("URL"); } }
            public int Duration { get { return Get<int>("Duration"); } }
            public int Reportable { get { return Get<int>("Reportable"); } }
            public string LessonStatus { get { return Get<string>("LessonStatus"); } }
            public int TimeSpent { get { return Get<int>("TimeSpent"); } }
            /// <summary>
            /// CompletedDate and LessonStatus each have an Is...Null check below. Call it before
            /// relying on these values for a module that may have no date or status.
            /// </summary>
            public DateTime CompletedDate { get { return Get<DateTime>("CompletedDate"); } }
            public double Score { get { return Get<double>("Score"); } }

            // The product's License holds the name of a ContentLicenseStatus; a module of no
            // product has none.
            public ContentLicenseStatus ContentLicenseStatus
            {
                // A null License gives Demo. A License text equal to a member name gives that
                // member. Enum.Parse is case-sensitive here and throws ArgumentException when the
                // text names no member. A text of digits parses as that number even when no member
                // has it.
                get { return IsNull("License") ? ContentLicenseStatus.Demo : (ContentLicenseStatus)Enum.Parse(typeof(ContentLicenseStatus), Get<string>("License")); }
            }

            /// <summary>
            /// The int is cast with no range check. A Status number with no matching member still
            /// comes back as a ContentStatus holding that number.
            /// </summary>
            public ContentStatus ContentStatus { get { return (ContentStatus)Get<int>("Status"); } }

            public bool IsLessonStatusNull()
            {
                return IsNull("LessonStatus");
            }

            public bool IsCompletedDateNull()
            {
                return IsNull("CompletedDate");
            }
        }

        /// <summary>
        /// Display sizes by module. Width and Height are string columns, so any unit or format in
        /// them is kept exactly as stored.
        /// </summary>
        public class ModulesDataTable : TypedDataTable<ModulesRow>
        {
            /// <summary>
            /// "ModuleID" is passed as the second argument here, where the view tables pass null.
            /// </summary>
            public ModulesDataTable()
                : base("Modules", "ModuleID",
                    "ModuleID", typeof(int), "ProductID", typeof(int), "Name", typeof(string), "Width", typeof(string), "Height", typeof(string))
            {
            }
        }

        public class ModulesRow : TypedDataRow
        {
            public ModulesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int ModuleID { get { return Get<int>("ModuleID"); } }
            public int ProductID { get { return Get<int>("ProductID"); } }
            /// <summary>
            /// Name, Width and Height write through the row indexer, so an edit moves the row's
            /// state the same way as any DataRow edit. ModuleID and ProductID have no setter.
            /// </summary>
            public string Name { get { return Get<string>("Name"); } set { this["Name"] = value; } }
            public string Width { get { return Get<string>("Width"); } set { this["Width"] = value; } }
            public string Height { get { return Get<string>("Height"); } set { this["Height"] = value; } }
        }

        /// <summary>
        /// Each record ties a trainee, a competent person and a creator together by ID. Unlike
        /// LessonPlanView, Score here is a string column, so a score text is kept as stored rather
        /// than as a number.
        /// </summary>
        public class TrainingRecordsDataTable : TypedDataTable<TrainingRecordsRow>
        {
            public TrainingRecordsDataTable()
                : base("TrainingRecords", "RecordID",
                    "RecordID", typeof(int), "TraineeID", typeof(int), "CompetentPersonID", typeof(int), "Activity", typeof(string),
                    "Description", typeof(string), "Location", typeof(string), "Duration", typeof(int), "Score", typeof(string),
                    "CompletedDate", typeof(DateTime), "CreatorID", typeof(int))
            {
            }
        }

        public class TrainingRecordsRow : TypedDataRow
        {
            public TrainingRecordsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int RecordID { get { return Get<int>("RecordID"); } }
            public int TraineeID { get { return Get<int>("TraineeID"); } }
            public int CompetentPersonID { get { return Get<int>("CompetentPersonID"); } }
            public string Activity { get { return Get<string>("Activity"); } }
            public string Description { get { return Get<string>("Description"); } }
            public string Location { get { return Get<string>("Location"); } }
            public int Duration { get { return Get<int>("Duration"); } }
            public string Score { get { return Get<string>("Score"); } }
            public DateTime CompletedDate { get { return Get<DateTime>("CompletedDate"); } }
            public int CreatorID { get { return Get<int>("CreatorID"); } }
        }

        /// <summary>
        /// Report rows that hold names as text rather than IDs: UserFullName and CompetentPerson.
        /// Score stays a string, as it is in TrainingRecords.
        /// </summary>
        public class UserCombinedTrainingViewDataTable : TypedDataTable<UserCombinedTrainingViewRow>
        {
            public UserCombinedTrainingViewDataTable()
                : base("UserCombinedTrainingView", null,
                    "UserID", typeof(int), "UserFullName", typeof(string), "Date", typeof(DateTime), "Activity", typeof(string),
                    "Description", typeof(string), "CompetentPerson", typeof(string), "Score", typeof(string), "Duration", typeof(int))
            {
            }
        }

        public class UserCombinedTrainingViewRow : TypedDataRow
        {
            public UserCombinedTrainingViewRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int UserID { get { return Get<int>("UserID"); } }
            public string UserFullName { get { return Get<string>("UserFullName"); } }
            public DateTime Date { get { return Get<DateTime>("Date"); } }
            public string Activity { get { return Get<string>("Activity"); } }
            public string Description { get { return Get<string>("Description"); } }
            public string CompetentPerson { get { return Get<string>("CompetentPerson"); } }
            public string Score { get { return Get<string>("Score"); } }
            public int Duration { get { return Get<int>("Duration"); } }
        }

        /// <summary>
        /// Certificate lines per user and module. Score is a double, as in LessonPlanView, and
        /// Reportable is an int.
        /// </summary>
        public class PrintCertViewDataTable : TypedDataTable<PrintCertViewRow>
        {
            public PrintCertViewDataTable()
                : base("PrintCertView", null,
                    "UserID", typeof(int), "FullName", typeof(string), "Department", typeof(string), "CurriculumName", typeof(string),
                    "ModuleName", typeof(string), "TimeSpent", typeof(int), "Score", typeof(double), "Reportable", typeof(int),
                    "Date", typeof(DateTime))
            {
            }
        }

        /// <summary>
        /// UserID is a column of the table but has no property on this row.
        /// </summary>
        public class PrintCertViewRow : TypedDataRow
        {
            public PrintCertViewRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string FullName { get { return Get<string>("FullName"); } }
            public string Department { get { return Get<string>("Department"); } }
            public string CurriculumName { get { return Get<string>("CurriculumName"); } }
            public string ModuleName { get { return Get<string>("ModuleName"); } }
            public int TimeSpent { get { return Get<int>("TimeSpent"); } }
            public double Score { get { return Get<double>("Score"); } }
            public int Reportable { get { return Get<int>("Reportable"); } }
            public DateTime Date { get { return Get<DateTime>("Date"); } }
        }
    }
}
