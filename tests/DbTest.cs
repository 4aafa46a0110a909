/*
 * Base class for the database tests. Each test class instance points DAHelper at its own temporary
 * OLE DB database file, builds it from schema.sql, and deletes the file on Dispose. The static
 * helpers build the NameValueCollection inputs that AccountInfo, RecordInfo and PlanInfo are made
 * from, with defaults the tests rely on. Other helpers read results back through DAHelper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selvetix.Finance.DataAccess.Tests
{
    /// <summary>
    /// Every test gets a fresh database made from the schema through DAHelper, as a caller makes it.
    /// </summary>
    public abstract class DbTest : IDisposable
    {
        /// <summary>
        /// A new GUID file name for each instance keeps one test's data from reaching the next.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");

        protected DbTest()
        {
            // DAHelper.ConnStr is static, which is why the assembly turns off parallel test runs.
            DAHelper.ConnStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path;
            // The schema is split on every ';', so no statement in it may hold a ';' inside a
            // literal; blank pieces, such as the one after the last ';', are dropped.
            string[] schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")).Split(';');
            string msg;
            // All statements run in one transaction, and 1 means every one succeeded; anything
            // else fails the test during construction.
            Assert.Equal(1, DAHelper.cusSqlListWithTran(schema.Where(s => s.Trim() != "").ToList(), out msg));
        }

        public void Dispose()
        {
            // xUnit calls Dispose after every test, so the file is removed even when the test
            // failed.
            File.Delete(path);
        }

        protected static string Str(decimal? d)
        {
            // The invariant culture writes 12.5 as "12.5" whatever the current culture, including
            // de-DE; null stays null, so the key holds no value.
            return d == null ? null : d.Value.ToString(CultureInfo.InvariantCulture);
        }

        protected static AccountInfo Acc(string name, byte type = 1, decimal balance = 0, decimal? total = null, string owner = "1")
        {
            // Every account is opened in the schema's default currency with begin date 2024-01-01
            // and flag 0, and belongs to owner "1" unless another owner is given.
            return new AccountInfo(new NameValueCollection { { "name", name }, { "accType", type.ToString() }, { "balance", Str(balance) },
                { "total", Str(total) }, { "beginDate", "2024-01-01" }, { "flag", "0" }, { "moneyName", "人民币" }, { "ownerID", owner }, { "remark", "" } });
        }

        protected static RecordInfo Rec(string accId, decimal? recIn, decimal? recOut, string date, string cate1 = "c1", string cate2 = null,
            int? quantity = null, string per = "1", byte doType = 11, byte recType = 0, string doId = "d", string remark = "r", bool isMain = true)
        {
            NameValueCollection v = new NameValueCollection { { "accID", accId }, { "cateID1", cate1 }, { "cateID2", cate2 }, { "occuDate", date },
                { "occuPerId", per }, { "doID", doId }, { "isMain", isMain.ToString() }, { "doType", doType.ToString() }, { "recType", recType.ToString() }, { "remark", remark } };
            // Only the keys for given amounts are added, so a record can have an in side, an out
            // side or both; each amount goes into both its plain key and its Def key.
            if (recIn != null) { v.Add("in", Str(recIn)); v.Add("inDef", Str(recIn)); }
            if (recOut != null) { v.Add("out", Str(recOut)); v.Add("outDef", Str(recOut)); }
            // quantity is left out entirely unless given.
            if (quantity != null) v.Add("quantity", quantity.ToString());
            return new RecordInfo(v);
        }

        protected static PlanInfo Plan(string name, byte type = 15, string accMain = "", string accOut = "", string endDate = null, string cate = "c1", decimal money = 10)
        {
            // By default the plan is monthly, runs 12 times, is not done automatically, and has an
            // open end date unless one is given.
            return new PlanInfo(new NameValueCollection { { "name", name }, { "type", type.ToString() }, { "remark", "" }, { "freq", "month" },
                { "beginDate", "2024-01-01" }, { "endDate", endDate }, { "doTimes", "12" }, { "autoDo", "false" }, { "money", Str(money) },
                { "cateId", cate }, { "occuPerID", "1" }, { "accMainId", accMain }, { "accOutId", accOut } });
        }

        /// <summary>
        /// Opens an account with an opening record through AccountDAL.add.
        /// </summary>
        protected static string NewAcc(string name, decimal balance = 0, byte type = 1, decimal? total = null, string date = "2024-01-01")
        {
            string msg;
            // The opening record carries the balance in with doType 5 on the given date, and has
            // an empty account ID because the account does not exist yet.
            return AccountDAL.add(Acc(name, type, balance, total), Rec("", balance, null, date, doType: 5), null, null, out msg);
        }

        /// <summary>
        /// The account's records' running balances, in date order.
        /// </summary>
        protected static decimal[] RunningBalances(string accId)
        {
            // createTime breaks ties between records on the same date, so same-day records keep
            // the order they were written in.
            return DAHelper.getDvBySql("select accBalance from tbRecord where accID='" + accId + "' order by occuDate,createTime").Cast<DataRowView>()
                .Select(r => (decimal)r["accBalance"]).ToArray();
        }

        protected static string RecId(string doId)
        {
            // When several records share a doID, the first one by isMain is taken.
            return (string)DAHelper.execScalar("select recordID from tbRecord where doID='" + doId + "' order by isMain");
        }

        protected static void Cate(string id, byte type, string parent = "0")
        {
            // Writes the category straight into tbCateInOut without going through AdminDAL; the ID
            // doubles as the name, and a parent other than "0" makes it level 2.
            DAHelper.execNonQuery("insert into tbCateInOut (cateID,cateName,parentID,cateType,cateLevel,sortNO) values ('" + id + "','" + id + "','" + parent + "',"
                + type + "," + (parent == "0" ? 1 : 2) + ",1)");
        }

        /// <summary>
        /// Runs f under the named culture, as on a machine set to it.
        /// </summary>
        protected static T InCulture<T>(string name, Func<T> f)
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            // The finally block restores the culture even when f throws, so later code runs in the
            // culture it started with.
            try { return f(); }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        protected static decimal Balance(string accId)
        {
            // Throws for an unknown ID, because getByID then returns null.
            return AccountDAL.getByID(accId).Balance;
        }
    }
}
