using System;
using System.Data.SQLite;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// The SQL function gen_guid(): a new GUID as text, for the UID columns.
    /// </summary>
    [SQLiteFunction(Name = "gen_guid", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class SqLiteGenerateGUID : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return Guid.NewGuid().ToString();
        }
    }
}
