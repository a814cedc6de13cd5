/*
 * Declares a single typed table for the site record and adds it to the set on construction. No
 * property returns it, so it is found as Tables["SiteView"].
 */
using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// The live site record: company, site and address details.
    /// </summary>
    public class dsSite : DataSet
    {
        public dsSite()
        {
            this.DataSetName = "dsSite";
            this.Tables.Add(new SiteViewDataTable());
        }

        public class SiteViewDataTable : TypedDataTable<SiteViewRow>
        {
            /// <summary>
            /// The table uses SiteID as its ID column and stores Status and Deleted as int columns,
            /// where vwUsers stores Deleted as bool.
            /// </summary>
            public SiteViewDataTable()
                : base("SiteView", "SiteID",
                    "SiteID", typeof(int), "SiteUID", typeof(string), "CompanyName", typeof(string), "SiteName", typeof(string),
                    "MshaID", typeof(string), "Address", typeof(string), "Address2", typeof(string), "City", typeof(string),
                    "State", typeof(string), "Zip", typeof(string), "OfficePhone", typeof(string), "Fax", typeof(string),
                    "Note", typeof(string), "Status", typeof(int), "Deleted", typeof(int))
            {
            }
        }

        /// <summary>
        /// Setters write straight into the row, so on an unchanged row a change leaves it Modified
        /// until AcceptChanges is called.
        /// </summary>
        public class SiteViewRow : TypedDataRow
        {
            public SiteViewRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Typed properties cover eleven of the twelve text fields; SiteID, SiteUID, Status and
            /// Deleted are read by column name, and MshaID is kept as text.
            /// </summary>
            public string CompanyName { get { return Get<string>("CompanyName"); } set { this["CompanyName"] = value; } }
            public string SiteName { get { return Get<string>("SiteName"); } set { this["SiteName"] = value; } }
            public string MshaID { get { return Get<string>("MshaID"); } set { this["MshaID"] = value; } }
            public string Address { get { return Get<string>("Address"); } set { this["Address"] = value; } }
            public string Address2 { get { return Get<string>("Address2"); } set { this["Address2"] = value; } }
            public string City { get { return Get<string>("City"); } set { this["City"] = value; } }
            public string State { get { return Get<string>("State"); } set { this["State"] = value; } }
            public string Zip { get { return Get<string>("Zip"); } set { this["Zip"] = value; } }
            public string OfficePhone { get { return Get<string>("OfficePhone"); } set { this["OfficePhone"] = value; } }
            public string Fax { get { return Get<string>("Fax"); } set { this["Fax"] = value; } }
            public string Note { get { return Get<string>("Note"); } set { this["Note"] = value; } }
        }
    }
}
