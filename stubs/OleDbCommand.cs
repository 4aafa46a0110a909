// Stand-in for Access's Jet OLE DB provider, which these machines lack: just the System.Data.OleDb
// members that the library calls, handed on to SQLite through Microsoft.Data.Sqlite.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Runs Jet SQL text, turned into SQLite's by JetSql, with its ? values bound in order.
    /// </summary>
    public sealed class OleDbCommand
    {
        public OleDbCommand()
        {
            Parameters = new OleDbParameterCollection();
        }

        public OleDbCommand(string commandText, OleDbConnection connection) : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        SqliteCommand prepare()
        {
            SqliteCommand comm = Connection.Sqlite.CreateCommand();
            comm.CommandText = JetSql.Translate(CommandText);
            comm.Transaction = Transaction == null ? null : Transaction.Sqlite;
            for (int i = 0; i < Parameters.Values.Count; i++)
                comm.Parameters.AddWithValue("$p" + i, Parameters.Values[i]);
            return comm;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand comm = prepare())
                return comm.ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of the first row, or null when no row comes back.
        /// </summary>
        public object ExecuteScalar()
        {
            OleDbDataReader reader = ExecuteReader();
            return reader.Read() ? reader.GetValue(0) : null;
        }

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            using (SqliteCommand comm = prepare())
            using (SqliteDataReader reader = comm.ExecuteReader())
                return new OleDbDataReader(reader, (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
        }
    }

    public sealed class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>
        /// Jet binds by position, so the name is not used.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }
}
