/*
 * Declares typed tables for curricula, activities, modules and module media, and two link views
 * that pair curricula with activities and activities with modules. Each table hands its name, an
 * ID column name and column name/type pairs to TypedDataTable. Only some row classes expose typed
 * properties; the rest are read by column name.
 */
using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Curricula, their activities and modules, the module media and the link views.
    /// </summary>
    public class dsCurricula : DataSet
    {
        public dsCurricula()
        {
            this.DataSetName = "dsCurricula";
            // Only vwCurricula is put into the set here; the other nested table classes are not
            // added by this constructor.
            this.Tables.Add(new vwCurriculaDataTable());
        }

        public vwCurriculaDataTable vwCurricula
        {
            // The lookup is by table name, so it depends on vwCurriculaDataTable passing
            // "vwCurricula" to its base; under any other name Tables[...] returns null, and so
            // does this property.
            get { return (vwCurriculaDataTable)this.Tables["vwCurricula"]; }
        }

        public class vwCurriculaDataTable : TypedDataTable<vwCurriculaRow>
        {
            /// <summary>
            /// The base receives the table name, CurriculumID, and then alternating column names
            /// and types, here five columns; IsAssignable is an int column rather than a bool.
            /// </summary>
            public vwCurriculaDataTable()
                : base("vwCurricula", "CurriculumID",
                    "CurriculumID", typeof(int), "CurriculumUID", typeof(string), "Name", typeof(string),
                    "Description", typeof(string), "IsAssignable", typeof(int))
            {
            }
        }

        public class vwCurriculaRow : TypedDataRow
        {
            public vwCurriculaRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Only CurriculumID has a typed property; CurriculumUID, Name, Description and
            /// IsAssignable are read through the row indexer by column name.
            /// </summary>
            public int CurriculumID { get { return Get<int>("CurriculumID"); } set { this["CurriculumID"] = value; } }
        }

        public class ActivitiesDataTable : TypedDataTable<ActivitiesRow>
        {
            /// <summary>
            /// EstimatedMinutesMin and EstimatedMinutesMax are two separate int columns; nothing in
            /// the table checks that the minimum does not exceed the maximum.
            /// </summary>
            public ActivitiesDataTable()
                : base("Activities", "ActivityID",
                    "ActivityID", typeof(int), "ActivityUID", typeof(string), "Name", typeof(string), "Description", typeof(string),
                    "Subject", typeof(string), "Objectives", typeof(string), "TeachingMethods", typeof(string),
                    "CourseMaterial", typeof(string), "EvaluationMethod", typeof(string),
                    "EstimatedMinutesMin", typeof(int), "EstimatedMinutesMax", typeof(int))
            {
            }
        }

        public class ActivitiesRow : TypedDataRow
        {
            public ActivitiesRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Name, Description and ActivityUID have no typed property and are reached by column
            /// name.
            /// </summary>
            public int ActivityID { get { return Get<int>("ActivityID"); } set { this["ActivityID"] = value; } }
            public string Subject { get { return Get<string>("Subject"); } set { this["Subject"] = value; } }
            public string Objectives { get { return Get<string>("Objectives"); } set { this["Objectives"] = value; } }
            public string TeachingMethods { get { return Get<string>("TeachingMethods"); } set { this["TeachingMethods"] = value; } }
            public string CourseMaterial { get { return Get<string>("CourseMaterial"); } set { this["CourseMaterial"] = value; } }
            public string EvaluationMethod { get { return Get<string>("EvaluationMethod"); } set { this["EvaluationMethod"] = value; } }
            public int EstimatedMinutesMin { get { return Get<int>("EstimatedMinutesMin"); } set { this["EstimatedMinutesMin"] = value; } }
            public int EstimatedMinutesMax { get { return Get<int>("EstimatedMinutesMax"); } set { this["EstimatedMinutesMax"] = value; } }
        }

        public class ModulesDataTable : TypedDataTable<ModulesRow>
        {
            /// <summary>
            /// Duration, ExpirationDays, SupervisorID and ProductID are plain int columns; no
            /// relation to other tables is declared for the ID columns in this set.
            /// </summary>
            public ModulesDataTable()
                : base("Modules", "ModuleID",
                    "ModuleID", typeof(int), "ModuleUID", typeof(string), "Name", typeof(string), "Description", typeof(string),
                    "URL", typeof(string), "Duration", typeof(int), "ExpirationDays", typeof(int), "SupervisorID", typeof(int),
                    "ProductID", typeof(int))
            {
            }
        }

        /// <summary>
        /// No typed accessors: read values with row["ModuleUID"] and the other column names.
        /// </summary>
        public class ModulesRow : TypedDataRow
        {
            public ModulesRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class ModuleMediaDataTable : TypedDataTable<ModuleMediaRow>
        {
            /// <summary>
            /// Each media row holds its content as a byte array in Data, with Size as a separate
            /// int column and ModuleID as an int linking column.
            /// </summary>
            public ModuleMediaDataTable()
                : base("ModuleMedia", "MediaID",
                    "MediaID", typeof(int), "MediaUID", typeof(string), "ModuleID", typeof(int), "Name", typeof(string),
                    "Type", typeof(string), "Size", typeof(int), "Data", typeof(byte[]))
            {
            }
        }

        public class ModuleMediaRow : TypedDataRow
        {
            public ModuleMediaRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class CurriculumActivityViewDataTable : TypedDataTable<CurriculumActivityViewRow>
        {
            /// <summary>
            /// Each row pairs one curriculum and one activity by ID and carries both names
            /// alongside, with SortOrder and Status as int columns of the pairing.
            /// </summary>
            public CurriculumActivityViewDataTable()
                : base("CurriculumActivityView", "CurriculumActivityID",
                    "CurriculumActivityID", typeof(int), "CurriculumID", typeof(int), "CurriculumName", typeof(string),
                    "ActivityID", typeof(int), "ActivityName", typeof(string), "SortOrder", typeof(int), "Status", typeof(int))
            {
            }
        }

        public class CurriculumActivityViewRow : TypedDataRow
        {
            public CurriculumActivityViewRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class ActivityModuleViewDataTable : TypedDataTable<ActivityModuleViewRow>
        {
            /// <summary>
            /// Has the same shape as CurriculumActivityView one level down: an activity paired with
            /// a module, each with its name, plus SortOrder and Status.
            /// </summary>
            public ActivityModuleViewDataTable()
                : base("ActivityModuleView", "ActivityModuleID",
                    "ActivityModuleID", typeof(int), "ActivityID", typeof(int), "ActivityName", typeof(string),
                    "ModuleID", typeof(int), "ModuleName", typeof(string), "SortOrder", typeof(int), "Status", typeof(int))
            {
            }
        }

        public class ActivityModuleViewRow : TypedDataRow
        {
            public ActivityModuleViewRow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }
}
