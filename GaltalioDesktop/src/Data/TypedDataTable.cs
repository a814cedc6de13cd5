using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Base of the typed tables of the data sets: builds the columns from name and type pairs, keys
    /// the table on its id column and makes rows of the typed row class, so Select() returns typed
    /// row arrays.
    /// </summary>
    public abstract class TypedDataTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        protected TypedDataTable(string tableName, string key, params object[] columns)
        {
            this.TableName = tableName;
            for (int i = 0; i < columns.Length; i += 2)
            {
                this.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }
            if (key != null)
            {
                this.PrimaryKey = new DataColumn[] { this.Columns[key] };
            }
        }

        public TRow this[int index]
        {
            get { return (TRow)this.Rows[index]; }
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (TRow)Activator.CreateInstance(typeof(TRow), builder);
        }

        protected override DataTable CreateInstance()
        {
            return (DataTable)Activator.CreateInstance(this.GetType());
        }
    }

    /// <summary>
    /// Base of the typed rows: a null column reads as the default of its type.
    /// </summary>
    public abstract class TypedDataRow : DataRow
    {
        protected TypedDataRow(DataRowBuilder builder) : base(builder)
        {
        }

        protected T Get<T>(string column)
        {
            object value = this[column];
            return value == DBNull.Value ? default(T) : (T)value;
        }
    }
}
