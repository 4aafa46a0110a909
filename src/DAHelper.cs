/*
 * Provides static entry points for database calls. Every method except getID and getDatareader
 * creates a DataAccess from the shared connection string, forwards one call to it, and disposes it
 * when the call returns. connStr is shared across the whole process and starts empty, so ConnStr
 * must be set before any query. getDatareader instead opens its own OleDbConnection and leaves it
 * tied to the reader it returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Selvetix.Finance.DataAccess
{
    public static class DAHelper
    {
        static string connStr = "";

        public static string ConnStr
        {
            get { return DAHelper.connStr; }
            set { DAHelper.connStr = value; }
        }

        /// <summary>
        /// Returns a new GUID in its default 36-character form with hyphens; AccountDAL uses it for
        /// new account IDs.
        /// </summary>
        public static string getID()
        {
            return Guid.NewGuid().ToString();
        }

        public static DataSet getDsBySql(IList<string> sqlstr)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.getDsBySql(sqlstr);
            }
        }

        public static DataView getDvBySql(string sqlStr)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.getDvBySql(sqlStr);
            }
        }

        public static DataTable getDataTableBySql(string sqlStr)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.getDataTableBySql(sqlStr);
            }
        }

        public static DataRowView getRowBySql(string sqlStr)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.getRowBySql(sqlStr);
            }
        }

        /// <summary>
        /// The caller owns the reader. CommandBehavior.CloseConnection closes the connection when
        /// the reader is closed, so a reader left open keeps its connection open.
        /// </summary>
        public static OleDbDataReader getDatareader(string sqlStr)
        {
            OleDbCommand comm = new OleDbCommand();
            comm.CommandType = System.Data.CommandType.Text;
            OleDbConnection conn = new OleDbConnection(ConnStr);
            comm.Connection = conn;

            if (conn.State != System.Data.ConnectionState.Open)
            {
                conn.Open();
            }

            comm.CommandText = sqlStr;
            try
            {
                return comm.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
            }
            catch
            {
                // No reader is handed back to close it, so the connection is closed here.
                conn.Close();
                throw;
            }
        }

        public static object execScalar(string sqlStr)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.execScalar(sqlStr);
            }
        }

        public static int execNonQuery(string sqlStr)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.execNonQuery(sqlStr);
            }
        }

        public static int execNonQuery(string sqlStr, string myPramValue)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.execNonQuery(sqlStr, myPramValue);
            }
        }

        /// <summary>
        /// Passes through whatever DataAccess returns; AccountDAL treats only 1 as success.
        /// </summary>
        public static int cusSqlListWithTran(IList<string> sqlStr, out string msg)
        {
            using (DataAccess da = new DataAccess(connStr))
            {
                return da.cusSqlListWithTran(sqlStr, out msg);
            }
        }
    }
}
