/*
 * Declares two typed tables with row classes: a product table whose rows map every column to a
 * property and offer enum views of License and Status, and a lookup that pairs module uids with
 * product uids. Each table overrides GetRowType and NewRowFromBuilder so the rows it creates are
 * its own row class.
 */
using System;
using System.Data;
using Galtalio.Services.Content.Providable;

namespace Galtalio.Services.Content.Service.Data
{
    /// <summary>
    /// Typed tables of the content service: the installed products, and which product holds
    /// each module.
    /// </summary>
    public class DataSetProduct : DataSet
    {
        public class ProductDataTable : TypedTableBase<ProductRow>
        {
            public ProductDataTable()
            {
                TableName = "Product";
                Columns.Add("ProductID", typeof(int));
                Columns.Add("ProductUID", typeof(string));
                Columns.Add("Name", typeof(string));
                Columns.Add("Description", typeof(string));
                Columns.Add("Path", typeof(string));
                Columns.Add("Version", typeof(string));
                Columns.Add("License", typeof(string));
                Columns.Add("Status", typeof(int));
                Columns.Add("Reportable", typeof(int));
                Columns.Add("Note", typeof(string));
            }

            // Number of rows holding the product; the filter ignores case.
            public int ProductUIDCount(string uid)
            {
                // A null uid is searched as an empty string, and each single quote is doubled so
                // it stays inside the filter literal: ab'c becomes ProductUID = 'ab''c'. The
                // result is 0 when no row matches and above 1 when the uid is duplicated.
                return Select("ProductUID = '" + (uid ?? string.Empty).Replace("'", "''") + "'").Length;
            }

            protected override Type GetRowType()
            {
                return typeof(ProductRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ProductRow(builder);
            }
        }

        public class ProductRow : DataRow
        {
            internal ProductRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Getters cast the cell directly and throw InvalidCastException on DBNull, so each
            /// column must hold a value before it is read.
            /// </summary>
            public int ProductID { get { return (int)this["ProductID"]; } set { this["ProductID"] = value; } }
            public string ProductUID { get { return (string)this["ProductUID"]; } set { this["ProductUID"] = value; } }
            public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
            public string Description { get { return (string)this["Description"]; } set { this["Description"] = value; } }
            public string Path { get { return (string)this["Path"]; } set { this["Path"] = value; } }
            public string Version { get { return (string)this["Version"]; } set { this["Version"] = value; } }
            public string License { get { return (string)this["License"]; } set { this["License"] = value; } }
            public int Status { get { return (int)this["Status"]; } set { this["Status"] = value; } }
            public int Reportable { get { return (int)this["Reportable"]; } set { this["Reportable"] = value; } }
            public string Note { get { return (string)this["Note"]; } set { this["Note"] = value; } }

            // License holds the name of a ContentLicenseStatus.
            public ContentLicenseStatus ContentLicenseStatus
            {
                // Enum.Parse matches the name case-sensitively, also accepts a numeric string such
                // as "2", and throws ArgumentException for an empty or unknown name. A DBNull
                // License fails earlier, at the string cast.
                get { return (ContentLicenseStatus)Enum.Parse(typeof(ContentLicenseStatus), License); }
            }

            public ContentStatus ContentStatus
            {
                // The int is cast without a check, so a Status with no matching member comes back
                // as an undefined enum value instead of an error.
                get { return (ContentStatus)Status; }
            }
        }

        public class ModuleLookupDataTable : TypedTableBase<ModuleLookupRow>
        {
            public ModuleLookupDataTable()
            {
                TableName = "ModuleLookup";
                Columns.Add("ModuleUID", typeof(string));
                Columns.Add("ProductUID", typeof(string));
            }

            protected override Type GetRowType()
            {
                return typeof(ModuleLookupRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ModuleLookupRow(builder);
            }
        }

        public class ModuleLookupRow : DataRow
        {
            internal ModuleLookupRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// The getters are read-only, so values come in through the indexer or by loading data;
            /// a DBNull cell throws InvalidCastException here.
            /// </summary>
            public string ModuleUID { get { return (string)this["ModuleUID"]; } }
            public string ProductUID { get { return (string)this["ProductUID"]; } }
        }
    }
}
