/*
 * Exercises DAHelper's query methods directly on tbCommWord and the seeded tbMoneyType, including
 * how empty results come back and that a failing statement list rolls back.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class GatewayTests : DbTest
    {
        [Fact]
        public void RunsSqlThroughTheGateway()
        {
            string id = DAHelper.getID();
            Assert.NotEqual(id, DAHelper.getID());
            Assert.Equal(1, DAHelper.execNonQuery("insert into tbCommWord (wordID,commWord) values ('" + id + "','a');"));
            // The value goes in through the '?' placeholder, so its quotes reach the table
            // unchanged.
            Assert.Equal(1, DAHelper.execNonQuery("update tbCommWord set commWord=? where wordID='" + id + "';", "it's \"b\""));
            Assert.Equal("it's \"b\"", DAHelper.execScalar("select commWord from tbCommWord;"));
            // When no row matches, execScalar and getRowBySql return null, while getDataTableBySql
            // still returns the columns.
            Assert.Null(DAHelper.execScalar("select commWord from tbCommWord where 1=2;"));
            Assert.Null(DAHelper.getRowBySql("select * from tbCommWord where 1=2;"));
            Assert.Equal(id, DAHelper.getRowBySql("select * from tbCommWord;")["wordID"]);
            Assert.Single(DAHelper.getDvBySql("select * from tbCommWord;"));
            Assert.Contains("createTime", DAHelper.getDataTableBySql("select * from tbCommWord where 1=2").Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // getDsBySql returns one table per query, in list order.
            DataSet ds = DAHelper.getDsBySql(new List<string> { "select * from tbCommWord;", "select * from tbMoneyType;" });
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("人民币", ds.Tables[1].Rows[0]["moneyName"]);
            System.Data.OleDb.OleDbDataReader odr = DAHelper.getDatareader("select commWord from tbCommWord;");
            Assert.True(odr.Read());
            Assert.Equal("it's \"b\"", odr.GetString(0));
            odr.Close();

            string msg;
            Assert.Equal(1, DAHelper.cusSqlListWithTran(new List<string> { "delete from tbCommWord;" }, out msg));
            // The failing select makes the list return something other than 1, with the error in
            // msg. The insert before it is rolled back, as the empty table afterwards shows.
            Assert.NotEqual(1, DAHelper.cusSqlListWithTran(new List<string> { "insert into tbCommWord (wordID) values ('x');", "select * from nowhere;" }, out msg));
            Assert.Contains("nowhere", msg);
            Assert.Null(DAHelper.execScalar("select * from tbCommWord;"));
        }
    }
}
