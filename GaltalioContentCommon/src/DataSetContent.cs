/*
 * Defines a typed manifest table of three string columns and its row class. The GetRowType and
 * NewRowFromBuilder overrides link the two, so every row the table creates is a ManifestRow and
 * can be cast to one to reach the typed getters.
 */
using System;
using System.Data;

namespace Galtalio.Content.Common
{
    /// <summary>
    /// Typed table of the package's content.manifest: one row per module database.
    /// </summary>
    public class DataSetContent : DataSet
    {
        public class ManifestDataTable : TypedTableBase<ManifestRow>
        {
            public ManifestDataTable()
            {
                TableName = "Manifest";
                Columns.Add("Identifier", typeof(string));
                Columns.Add("FileName", typeof(string));
                Columns.Add("AccessKey", typeof(string));
            }

            protected override Type GetRowType()
            {
                return typeof(ManifestRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ManifestRow(builder);
            }
        }

        public class ManifestRow : DataRow
        {
            internal ManifestRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// The getters cast the cell directly, so reading a column that holds DBNull throws
            /// InvalidCastException.
            /// </summary>
            public string Identifier { get { return (string)this["Identifier"]; } }
            public string FileName { get { return (string)this["FileName"]; } }
            public string AccessKey { get { return (string)this["AccessKey"]; } }
        }
    }
}
