using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Selvetix.Finance.DataAccess
{
    /// <summary>
    /// One open OLE DB connection that runs SQL text for one DAHelper call; Dispose closes it.
    /// </summary>
    public sealed class DataAccess : IDisposable
    {
        OleDbConnection conn;

        public DataAccess(string connStr)
        {
            conn = new OleDbConnection(connStr);
            conn.Open();
        }

        /// <summary>
        /// One table per statement, in the order given.
        /// </summary>
        public DataSet getDsBySql(IList<string> sqlstr)
        {
            DataSet ds = new DataSet();
            foreach (string sql in sqlstr)
            {
                ds.Tables.Add(getDataTableBySql(sql));
            }
            return ds;
        }

        public DataView getDvBySql(string sqlStr)
        {
            return getDataTableBySql(sqlStr).DefaultView;
        }

        /// <summary>
        /// The columns are there even when no row comes back.
        /// </summary>
        public DataTable getDataTableBySql(string sqlStr)
        {
            DataTable dt = new DataTable();
            new OleDbDataAdapter(new OleDbCommand(sqlStr, conn)).Fill(dt);
            return dt;
        }

        /// <summary>
        /// The first row, or null when no row comes back.
        /// </summary>
        public DataRowView getRowBySql(string sqlStr)
        {
            DataView dv = getDvBySql(sqlStr);
            return dv.Count == 0 ? null : dv[0];
        }

        /// <summary>
        /// The first column of the first row, or null when no row comes back.
        /// </summary>
        public object execScalar(string sqlStr)
        {
            return new OleDbCommand(sqlStr, conn).ExecuteScalar();
        }

        public int execNonQuery(string sqlStr)
        {
            return new OleDbCommand(sqlStr, conn).ExecuteNonQuery();
        }

        /// <summary>
        /// The statement's one ? takes myPramValue.
        /// </summary>
        public int execNonQuery(string sqlStr, string myPramValue)
        {
            OleDbCommand comm = new OleDbCommand(sqlStr, conn);
            comm.Parameters.AddWithValue("?", myPramValue);
            return comm.ExecuteNonQuery();
        }

        /// <summary>
        /// 1 once every statement is committed; else all are rolled back, msg holds the error and
        /// -1 comes back.
        /// </summary>
        public int cusSqlListWithTran(IList<string> sqlStr, out string msg)
        {
            OleDbTransaction tran = conn.BeginTransaction();
            try
            {
                foreach (string sql in sqlStr)
                {
                    OleDbCommand comm = new OleDbCommand(sql, conn);
                    comm.Transaction = tran;
                    comm.ExecuteNonQuery();
                }
                tran.Commit();
                msg = "";
                return 1;
            }
            catch (Exception e)
            {
                tran.Rollback();
                msg = e.Message;
                return -1;
            }
        }

        public void Dispose()
        {
            conn.Close();
        }
    }
}
