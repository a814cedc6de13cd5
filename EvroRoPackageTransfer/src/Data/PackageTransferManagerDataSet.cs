/*
 * Typed DataSet with one Package table, holding one row per package transfer job: its source,
 * destination, state, progress and error. The table builds its columns and key in its constructor.
 * It overrides the DataTable factory methods, so every row it creates, finds or clones is a
 * PackageRow. Callers get a row from NewPackageRow, fill it in, and add it with AddPackageRow.
 */
using System;
using System.Data;

namespace EvroRo.PackageTransfer.Data
{
    /// <summary>
    /// Typed DataSet over the Package table of PackageTransferManager.s3db. New rows get negative
    /// PackageIDs until DataMgr inserts them and copies back the database key.
    /// </summary>
    public class PackageTransferManagerDataSet : DataSet
    {
        /// <summary>
        /// Created in the constructor and never replaced, so Package always returns the same table.
        /// </summary>
        private PackageDataTable tablePackage;

        public PackageTransferManagerDataSet()
        {
            this.DataSetName = "PackageTransferManagerDataSet";
            this.tablePackage = new PackageDataTable();
            this.Tables.Add(this.tablePackage);
        }

        public PackageDataTable Package
        {
            get { return this.tablePackage; }
        }

        public class PackageDataTable : TypedTableBase<PackageRow>
        {
            public PackageDataTable()
            {
                this.TableName = "Package";
                // With seed -1 and step -1, the first new row gets -1, the next -2, and so on.
                // This keeps new IDs apart from positive database keys.
                DataColumn packageID = this.Columns.Add("PackageID", typeof(long));
                packageID.AutoIncrement = true;
                packageID.AutoIncrementSeed = -1;
                packageID.AutoIncrementStep = -1;
                // Rows.Find in FindByPackageID searches this primary key. The key also rejects two
                // rows with the same PackageID.
                this.PrimaryKey = new DataColumn[] { packageID };
                // Adding a row whose PackageUID was never set throws NoNullAllowedException, so
                // set it before AddPackageRow.
                this.Columns.Add("PackageUID", typeof(Guid)).AllowDBNull = false;
                this.Columns.Add("JobBITSUID", typeof(Guid));
                this.Columns.Add("ProductUID", typeof(Guid));
                this.Columns.Add("JobSource", typeof(string));
                this.Columns.Add("JobState", typeof(string));
                this.Columns.Add("JobName", typeof(string));
                this.Columns.Add("JobProgress", typeof(long));
                this.Columns.Add("JobError", typeof(string));
                this.Columns.Add("PackageType", typeof(string));
                this.Columns.Add("PackageMetadata", typeof(string));
                this.Columns.Add("PackageSourceBase", typeof(string));
                this.Columns.Add("PackageSource", typeof(string));
                this.Columns.Add("PackageDestinationBase", typeof(string));
                this.Columns.Add("PackageDestination", typeof(string));
                this.Columns.Add("CreatedDate", typeof(DateTime));
            }

            public PackageRow NewPackageRow()
            {
                // This cast holds because NewRowFromBuilder below makes every new row a
                // PackageRow.
                return (PackageRow)this.NewRow();
            }

            public void AddPackageRow(PackageRow row)
            {
                // Rows.Add enforces the key and PackageUID rules. Once added, the row's state is
                // Added.
                this.Rows.Add(row);
            }

            public PackageRow FindByPackageID(long packageID)
            {
                // Returns null when no row has that ID.
                return (PackageRow)this.Rows.Find(packageID);
            }

            protected override DataTable CreateInstance()
            {
                // Clone and Copy of the table call this, so copies are PackageDataTable rather
                // than a plain DataTable.
                return new PackageDataTable();
            }

            protected override Type GetRowType()
            {
                // Lets the table build row arrays, such as the results of Select, as PackageRow[].
                return typeof(PackageRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PackageRow(builder);
            }
        }

        /// <summary>
        /// A string column that holds null reads as null; a null key, Guid or number column throws.
        /// </summary>
        public class PackageRow : DataRow
        {
            /// <summary>
            /// Internal, so rows come only from the table's NewRowFromBuilder.
            /// </summary>
            internal PackageRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public long PackageID { get { return (long)this["PackageID"]; } set { this["PackageID"] = value; } }
            public Guid PackageUID { get { return (Guid)this["PackageUID"]; } set { this["PackageUID"] = value; } }
            /// <summary>
            /// Call IsJobBITSUIDNull before reading this. Since a Guid property cannot take null,
            /// SetJobBITSUIDNull is how the value is cleared.
            /// </summary>
            public Guid JobBITSUID { get { return (Guid)this["JobBITSUID"]; } set { this["JobBITSUID"] = value; } }
            public Guid ProductUID { get { return (Guid)this["ProductUID"]; } set { this["ProductUID"] = value; } }
            public string JobSource { get { return this["JobSource"] as string; } set { this["JobSource"] = value; } }
            public string JobState { get { return this["JobState"] as string; } set { this["JobState"] = value; } }
            public string JobName { get { return this["JobName"] as string; } set { this["JobName"] = value; } }
            public long JobProgress { get { return (long)this["JobProgress"]; } set { this["JobProgress"] = value; } }
            public string JobError { get { return this["JobError"] as string; } set { this["JobError"] = value; } }
            public string PackageType { get { return this["PackageType"] as string; } set { this["PackageType"] = value; } }
            public string PackageMetadata { get { return this["PackageMetadata"] as string; } set { this["PackageMetadata"] = value; } }
            public string PackageSourceBase { get { return this["PackageSourceBase"] as string; } set { this["PackageSourceBase"] = value; } }
            public string PackageSource { get { return this["PackageSource"] as string; } set { this["PackageSource"] = value; } }
            public string PackageDestinationBase { get { return this["PackageDestinationBase"] as string; } set { this["PackageDestinationBase"] = value; } }
            public string PackageDestination { get { return this["PackageDestination"] as string; } set { this["PackageDestination"] = value; } }
            public DateTime CreatedDate { get { return (DateTime)this["CreatedDate"]; } set { this["CreatedDate"] = value; } }

            public bool IsJobBITSUIDNull() { return this.IsNull("JobBITSUID"); }
            public void SetJobBITSUIDNull() { this["JobBITSUID"] = DBNull.Value; }
            public bool IsProductUIDNull() { return this.IsNull("ProductUID"); }
            public void SetProductUIDNull() { this["ProductUID"] = DBNull.Value; }
            public bool IsJobErrorNull() { return this.IsNull("JobError"); }
            public void SetJobErrorNull() { this["JobError"] = DBNull.Value; }
            public bool IsPackageDestinationBaseNull() { return this.IsNull("PackageDestinationBase"); }

            /// <summary>
            /// These read RowState. A row from NewPackageRow is Detached until AddPackageRow and
            /// Added after it. It becomes Modified after an edit once its changes were accepted,
            /// and Deleted after Delete until changes are accepted.
            /// </summary>
            public bool IsModified() { return this.RowState == DataRowState.Modified; }
            public bool IsDeleted() { return this.RowState == DataRowState.Deleted; }
            public bool IsDetached() { return this.RowState == DataRowState.Detached; }
        }
    }
}
