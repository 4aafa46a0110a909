// Stand-in for Access's Jet OLE DB provider, which these machines lack: just the System.Data.OleDb
// members that the library calls, handed on to SQLite through Microsoft.Data.Sqlite.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Holds every row of the result, read at once with Jet's types, so that its caller can write
    /// to the same tables while it reads.
    /// </summary>
    public sealed class OleDbDataReader
    {
        readonly OleDbConnection closeWith;
        internal readonly string[] Names;
        internal readonly Type[] Types;
        internal readonly List<object[]> Rows = new List<object[]>();
        int row = -1;

        internal OleDbDataReader(SqliteDataReader reader, OleDbConnection closeWith)
        {
            this.closeWith = closeWith;
            Names = new string[reader.FieldCount];
            Types = new Type[reader.FieldCount];
            for (int i = 0; i < Names.Length; i++)
            {
                Names[i] = reader.GetName(i);
                Types[i] = JetSql.TypeOf(reader.GetDataTypeName(i));
            }
            while (reader.Read())
            {
                object[] values = new object[Names.Length];
                reader.GetValues(values);
                Rows.Add(values);
            }
            for (int i = 0; i < Names.Length; i++)
            {
                // A column with no declared type, such as an aggregate, takes its values' type.
                foreach (object[] values in Rows)
                    if (Types[i] == null && !(values[i] is DBNull))
                        Types[i] = JetSql.TypeOf(values[i]);
                Types[i] = Types[i] ?? typeof(object);
                foreach (object[] values in Rows)
                    values[i] = JetSql.ToJet(values[i], Types[i]);
            }
        }

        public bool Read()
        {
            return ++row < Rows.Count;
        }

        internal object GetValue(int i)
        {
            return Rows[row][i];
        }

        public bool IsDBNull(int i)
        {
            return GetValue(i) is DBNull;
        }

        public decimal GetDecimal(int i)
        {
            return (decimal)GetValue(i);
        }

        public int GetInt32(int i)
        {
            return (int)GetValue(i);
        }

        public string GetString(int i)
        {
            return (string)GetValue(i);
        }

        public void Close()
        {
            if (closeWith != null)
                closeWith.Close();
        }
    }

    public sealed class OleDbDataAdapter
    {
        readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        /// <summary>
        /// Adds the result's columns, even when no row comes back, and its rows; a repeated column
        /// name gets a number, as OLE DB gives it.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            OleDbDataReader reader = selectCommand.ExecuteReader();
            for (int i = 0; i < reader.Names.Length; i++)
            {
                string name = reader.Names[i];
                for (int n = 1; dataTable.Columns.Contains(name); n++)
                    name = reader.Names[i] + n;
                dataTable.Columns.Add(name, reader.Types[i]);
            }
            foreach (object[] values in reader.Rows)
                dataTable.Rows.Add(values);
            return reader.Rows.Count;
        }
    }
}
