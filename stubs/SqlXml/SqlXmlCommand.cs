// Stand-in for the SQLXML managed classes (Microsoft.Data.SqlXml): only the members that
// SCORMRTEDataMgrMSSQL calls. It hands the command to System.Data.SqlClient instead of OLE DB.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;

namespace Microsoft.Data.SqlXml
{
    public enum SqlXmlCommandType
    {
        Sql
    }

    public class SqlXmlCommand
    {
        private string connectionString;

        public SqlXmlCommand(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// The real SqlXmlCommandType also has XPath, Template, UpdateGram and other kinds, but
        /// this enum has only Sql. ExecuteXmlReader never reads CommandType, so CommandText always
        /// runs as plain SQL.
        /// </summary>
        public SqlXmlCommandType CommandType { get; set; }

        public string CommandText { get; set; }

        public string RootTag { get; set; }

        // Runs the command text, whose FOR XML result comes back as fragments, and wraps them in RootTag.
        public XmlReader ExecuteXmlReader()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            foreach (string part in connectionString.Split(';'))
            {
                string[] pair = part.Split(new char[] { '=' }, 2);
                if (pair.Length == 2 && !pair[0].Trim().Equals("provider", StringComparison.OrdinalIgnoreCase))
                {
                    builder[pair[0].Trim()] = pair[1].Trim();
                }
            }

            StringBuilder xml = new StringBuilder();
            using (SqlConnection conn = new SqlConnection(builder.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(CommandText, conn))
            {
                conn.Open();
                using (XmlReader reader = cmd.ExecuteXmlReader())
                {
                    reader.MoveToContent();
                    while (!reader.EOF)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            xml.Append(reader.ReadOuterXml());
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                }
            }

            if (!String.IsNullOrEmpty(RootTag))
            {
                xml.Insert(0, "<" + RootTag + ">").Append("</" + RootTag + ">");
            }
            return XmlReader.Create(new StringReader(xml.ToString()));
        }
    }
}
