/*
 * Builds SQL text for the account table and its linked record and plan tables, and runs it through
 * DAHelper. Text values pass through esc, which doubles each single quote, and numeric text passes
 * through intValue or decValue, which parse it and print it back in the invariant culture. Writes
 * that touch several tables are gathered into one list of statements and handed to
 * cusSqlListWithTran in a single call, which counts as success only when it returns 1. Account
 * state lives in accFlag: open and getAccByPerAndType use 0, close sets 201, and getLogoutAcc
 * counts rows above 200.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
namespace Selvetix.Finance.DataAccess
{
    public sealed class AccountDAL
    {
        //***********************
        //帐户相关
        //***********************

        /// <summary>
        /// The account types that carry a Total.
        /// </summary>
        public enum emType
        {
            fund = 21,
            credit = 51
        }

        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in SQL text; for example
        /// it's becomes it''s. A null stays null, and C# concatenates null as an empty string.
        /// </summary>
        private static string esc(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses integer text in the invariant culture and prints it back, so "007" becomes "7".
        /// Non-integer text throws FormatException before any SQL is built or run.
        /// </summary>
        private static string intValue(string value)
        {
            return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Works the same way for decimals: NumberStyles.Number allows a sign, thousands separators
        /// and a decimal point, so "1,234.50" becomes "1234.50" and keeps its scale.
        /// </summary>
        private static string decValue(string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
   
        //关帐
        public static IList<string> getCloseAccSql(string ID)
        {
            List<string> list = new List<string>();
            // Plans on either side of the account are deleted before the flag is set to 201, the
            // value that getLogoutAcc counts with accFlag>200. open later resets the flag to 0 but
            // does not restore these plans.
            list.Add("delete from tbPlan where AccMainID='" + esc(ID) + "' or AccOutID='" + esc(ID) + "';");
            list.Add("update tbAccount set accFlag=201,UpdateTime=Now() where accId='" + esc(ID) + "';");
            return list;
        }

        internal  static string getAddAccSortNo()
        {
            // The next sort number is one above the current maximum, so a maximum of 7 gives 8. An
            // empty result text, such as a max over no rows, counts as 0, so the first account
            // gets 1. This query runs on its own, while the insert string is being built.
            string maxSortNo = DAHelper.execScalar("select max(sortNo) from tbAccount;").ToString();
            int sortNo = maxSortNo == string.Empty ? 0 : int.Parse(maxSortNo); sortNo++;
            return sortNo.ToString();
        }

        /// <summary>
        /// 添加帐户基本操作
        /// </summary>
        public static string add(AccountInfo a,RecordInfo inRec,
            RecordInfo outRec,PlanInfo plan,out string reMsg)
        {
            // Names must be unique across all accounts, closed ones included. A clash returns "-2"
            // with a message, a failed write returns "-1", and success returns the new account ID.
            if (isHaveByName(a.Name)) { reMsg = "has the name"; return "-2"; }

            List<string> list = new List<string>();
            // The ID is made here, not by the database, so the record and plan statements built
            // below can name the account before its insert runs.
            string newAccID=DAHelper.getID();

            // A missing Total is written as SQL null. BeginDate is written with the fixed pattern
            // yyyy/MM/dd HH:mm:ss in the invariant culture, whatever the machine's settings.
            list.Add("insert into tbAccount (AccID,AccName,AccType,AccNO,OwnerID,OrganID,MoneyName,Remark,Total,Balance,BeginDate,sortNO) values ('" + newAccID + "','" + esc(a.Name) + "'," + a.Type + ",'"+esc(a.AccNO)+"','"+esc(a.OwnerID)+"','"+esc(a.OrganID)+"','"+esc(a.MoneyName)+"','" + esc(a.Remark) + "'," + (a.Total.HasValue ? a.Total.Value.ToString(CultureInfo.InvariantCulture) : "null") + "," + a.Balance.ToString(CultureInfo.InvariantCulture) + ",'"+a.BeginDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)+"',"+getAddAccSortNo()+");");
            
            // The opening record gets the new ID before its statements are built, so those
            // statements refer to the new account.
            inRec.AccID = newAccID;
            list.AddRange(RecordDAL.getAddSqlStr(inRec));
            // outRec is optional and keeps its own AccID; it is not pointed at the new account.
            if (outRec != null)
            {
                list.AddRange(RecordDAL.getTransferOutAccSql(outRec));
            }

            if (plan != null)
            {
                // For a transfer plan, the caller's AccOutID names the other account: it moves to
                // AccMainID and the new account becomes AccOutID. Any other plan type gets the new
                // account as AccMainID.
                if (plan.PlanType == (byte)RecordTypeDAL.emTransferType.trasfer)
                {
                    plan.AccMainID = plan.AccOutID;
                    plan.AccOutID = newAccID;
                }
                else
                {
                    plan.AccMainID = newAccID;
                }
                // The message from getPlanAddSql is overwritten by the cusSqlListWithTran call
                // below, so the caller only ever sees that later message.
                list.Add(PlanDAL.getPlanAddSql(plan,out reMsg));
            }

            // The list runs in this order: account row, opening record, optional transfer
            // statements, then the plan.
            if (DAHelper.cusSqlListWithTran(list, out reMsg) == 1)
            {
                return newAccID;
            }
            else
            {
                return "-1";
            }
        }

        /// <summary>
        /// Follows the same flow as add, with four differences: no Total column is written, debtRec
        /// is the record tied to the new account, inRec adds the transfer-in statements, and a plan
        /// always gets the new account as AccMainID with no swap.
        /// </summary>
        public static string addDebtAcc(AccountInfo a, RecordInfo debtRec, RecordInfo inRec, PlanInfo plan, out string reMsg)
        {
            if (isHaveByName(a.Name)) { reMsg = "has the name"; return "-2"; }

            List<string> list = new List<string>();
            string newAccID = DAHelper.getID();

            list.Add("insert into tbAccount (AccID,AccName,AccType,AccNO,OwnerID,OrganID,MoneyName,Remark,Balance,BeginDate,sortNO) values ('" + newAccID + "','" + esc(a.Name) + "'," + a.Type + ",'" + esc(a.AccNO) + "','" + esc(a.OwnerID) + "','" + esc(a.OrganID) + "','" + esc(a.MoneyName) + "','" + esc(a.Remark) + "'," + a.Balance.ToString(CultureInfo.InvariantCulture) + ",'" + a.BeginDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'," + getAddAccSortNo() + ");");

            debtRec.AccID = newAccID;
            list.AddRange(RecordDAL.getAddSqlStr(debtRec));
            if (inRec != null)
            {
                list.AddRange(RecordDAL.getTransferInAccSql(inRec));
            }

            if (plan != null)
            {
                plan.AccMainID = newAccID;
                list.Add(PlanDAL.getPlanAddSql(plan, out reMsg));
            }

            if (DAHelper.cusSqlListWithTran(list, out reMsg) == 1)
            {
                return newAccID;
            }
            else
            {
                return "-1";
            }
        }
        
        /// <summary>
        /// 修改帐户信息
        /// </summary>
        public static int edit(string id, string name, string accNO, string ownerPerId, string orgId, string beginDate, string remark)
        {
            // Another account with the same name returns -2. The account's own row is excluded, so
            // keeping its current name passes. Otherwise the row count from execNonQuery is
            // returned, which is 0 when id matches nothing.
            if (isHaveByName(id, name)) { return  -2; }

            // beginDate is stored as the caller's text, unlike add, which formats a DateTime
            // itself.
            string sqlStr = "update tbAccount set accName='" + esc(name) + "',remark='"+esc(remark)+"',accNO='"+esc(accNO)
                +"',ownerID='"+esc(ownerPerId)+"',organId='"+esc(orgId)+"',beginDate='"+esc(beginDate)+"',updateTime=Now() where accId='" + esc(id) + "';";

            return DAHelper.execNonQuery(sqlStr);
        }

        /// <summary>
        /// The record is queued ahead of the account update, and both go in one cusSqlListWithTran
        /// call. A null total writes SQL null; other text goes through decValue and throws on bad
        /// input before anything runs. money replaces Balance rather than adding to it.
        /// </summary>
        public static bool editBalance(string id, decimal money,string total, RecordInfo rec, out string reMsg)
        {
            List<string> list = new List<string>();
            list.AddRange(RecordDAL.getAddSqlStr(rec));
            list.Add("update tbAccount set Total=" + (total == null ? "null" : decValue(total)) + ",Balance=" + money.ToString(CultureInfo.InvariantCulture) + ",updateTime=Now() where accId='" + esc(id) + "';");

            return DAHelper.cusSqlListWithTran(list, out reMsg) == 1;
        }

        /// <summary>
        /// Moves all records and plans of fromId onto toId, adds its balance to toId and deletes
        /// fromId.
        /// </summary>
        public static bool uniteAcc(string fromId, string toId)
        {
            // The source row is read first because the list below deletes it; its Type and amounts
            // are written into the SQL text as literals.
            AccountInfo acc = getByID(fromId);

            List<string> list = new List<string>();
            // Total is added only for fund and credit types; such an account with no total adds 0.
            list.Add("update tbAccount set "+(acc.Type==(byte)AccountDAL.emType.fund||acc.Type==(byte)AccountDAL.emType.credit?"total=total+"+acc.Total.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)+",":"")+"Balance=Balance+" + acc.Balance.ToString(CultureInfo.InvariantCulture) + ",updateTime=Now() where accId='" + esc(toId) + "';");
            // Records and both plan columns are moved to toId before the source row is deleted, so
            // none of these tables still names fromId afterwards.
            list.Add("update tbRecord set accId='" + esc(toId) + "' where accId='" + esc(fromId) + "';");
            list.Add("update tbPlan set accMainId='" + esc(toId) + "' where accMainId='" + esc(fromId) + "';");
            list.Add("update tbPlan set accOutId='" + esc(toId) + "' where accOutId='" + esc(fromId) + "';");
            list.Add("delete from tbAccount where accId='" + esc(fromId) + "';");

            string reMsg;
            if (DAHelper.cusSqlListWithTran(list,out reMsg) == 1)
            {
                // Runs only after the list succeeds, as a separate call, with toId and whether the
                // merged-in account was of credit type.
                AdminDAL.ReSetRecTabBalanceForAcc(toId, acc.Type==(byte)AccountDAL.emType.credit);
                return true;
            }
            else
            {
                return false;
            }
        }


        public static bool sortSet(string id1, string sortNo1, string id2, string sortNo2)
        {
            // Both sort numbers go through intValue while the strings are built, so bad text
            // throws before any write is attempted.
            List<string> list = new List<string>();
            list.Add("update tbAccount set SortNO=" + intValue(sortNo1) + ",updateTime=Now() where accId='" + esc(id1) + "';");
            list.Add("update tbAccount set SortNO=" + intValue(sortNo2) + ",updateTime=Now() where accId='" + esc(id2) + "';");
            string msg;

            return DAHelper.cusSqlListWithTran(list, out msg) == 1;
        }

        public static DataView getAll()
        {
            string sqlStr = "select * from tbAccount order by sortNO asc;";
            return DAHelper.getDvBySql(sqlStr);
        }

        public static DataView getByType(string typeCode)
        {
            // typeCode must be integer text, or intValue throws.
            string sqlStr = "select * from tbAccount where accType=" + intValue(typeCode)+" order by sortNO asc;";
            return DAHelper.getDvBySql(sqlStr);
        }

        public static DataView getLogoutAcc(string typeCode)
        {
            // typeCode "-1" counts all types, "ClaimsDebt" counts types 61 and 101 together, and
            // any other value must be integer text. Rows with accFlag above 200 are grouped by the
            // year of beginDate as text, giving one row per year with its count.
            string sqlStr = "SELECT count(AccName) as accCount, cstr(year(beginDate)) as accYear from tbAccount where accFlag>200 " + (typeCode == "-1" ? "" : typeCode=="ClaimsDebt"?" and (accType=61 or accType=101) ":" and accType=" + intValue(typeCode))
                + " group by  cstr(year(beginDate));";

            return DAHelper.getDvBySql(sqlStr);
        }

        public static AccountInfo getByID(string id)
        {
            string sqlStr = "select * from tbAccount where accId='" + esc(id) + "';";

            DataRowView drv = DAHelper.getRowBySql(sqlStr);

            // Returns null when no row matches the ID.
            if (drv==null)  return null;

            // Keys must match what the AccountInfo constructor reads: accName goes in as "name"
            // and accFlag as "flag". Values are column texts, so a database null in total becomes
            // empty text and ends up as a null Total.
            NameValueCollection v = new NameValueCollection();
            v.Add("accID", drv["accID"].ToString());
            v.Add("accNO", drv["accNO"].ToString());
            v.Add("name", drv["accName"].ToString());
            v.Add("accType", drv["accType"].ToString());
            v.Add("ownerID", drv["ownerID"].ToString());
            v.Add("organID", drv["organID"].ToString());
            v.Add("moneyName", drv["moneyName"].ToString());
            v.Add("total", drv["total"].ToString());
            v.Add("balance", drv["balance"].ToString());
            v.Add("beginDate", drv["beginDate"].ToString());
            v.Add("flag", drv["accFlag"].ToString());
            v.Add("remark", drv["remark"].ToString());
            return new AccountInfo(v);
        }

        private static bool isHaveByName(string name)
        {
            string sqlStr = "select * from tbAccount where accName='" + esc(name) + "';";
            // Any returned value counts as a match. There is no flag filter, so closed accounts
            // still hold their names.
            return DAHelper.execScalar(sqlStr) != null;
        }

        private static bool isHaveByName(string id, string name)
        {
            // Runs the same check but skips the account with this id, for renames.
            string sqlStr = "select * from tbAccount where accId<>'" + esc(id) + "' and accName='" + esc(name) + "';";
            return DAHelper.execScalar(sqlStr) != null;
        }
        //下面用在删除前检查所用
        public static int isUseredAccount(string ID)
        {
            // Returns -1 if any record uses the account, -2 if only plans do, and 0 if neither
            // does. Records are checked first, so an account with both returns -1.
            string sqlStr = "select * from tbRecord where accId='" + esc(ID) + "';";

            if (DAHelper.execScalar(sqlStr) != null)
            {
                return -1;
            }

            sqlStr = "select * from tbPlan where AccMainID='" + esc(ID) + "' or AccOutID='" + esc(ID) + "';";

            if (DAHelper.execScalar(sqlStr) != null)
            {
                return -2;
            }

            return 0;
        }

        public static DataView getAccByPerAndType(string perID, string accType)
        {
            // Returns only open accounts (accFlag 0). accType "-1" means every type and perID
            // "all" means every owner, and the two filters combine; for example, "-1" with "all"
            // returns every open account.
            string sqlStr = "SELECT accId,accName,accType,moneyName,balance,total,total,ownerId,organId FROM tbAccount where  accFlag=0 " + (accType == "-1" ? "" : " and accType=" + intValue(accType)) + (perID == "all" ? "" : " and ownerId='" + esc(perID) + "'") + ";";

            return DAHelper.getDvBySql(sqlStr);
        }

        public static bool open(string id)
        {
            string sqlStr = "update tbAccount set accFlag=0,UpdateTime=Now() where accId='" + esc(id) + "';";

            // Returns true only when exactly one row changed, so an unknown id gives false.
            return DAHelper.execNonQuery(sqlStr) == 1;
        }

        public static bool close(string ID, out string msg)
        {
            List<string> list = new List<string>();
            // Runs the statements from getCloseAccSql through one cusSqlListWithTran call, so the
            // plan deletes and the flag change are sent together.
            list.AddRange(getCloseAccSql(ID));

            return DAHelper.cusSqlListWithTran(list, out msg) == 1;
        }

        public static bool delById(string ID, out string msg)
        {
            List<string> list = new List<string>();
            // Deletes plans, then records, then the account row. Unlike close, this also removes
            // the account's record history.
            list.Add("delete from tbPlan where AccMainID='" + esc(ID) + "' or AccOutID='" + esc(ID) + "';");
            list.Add("delete from tbRecord where accId='" + esc(ID) + "'");
            list.Add("delete from tbAccount where accId='" + esc(ID) + "'");

            return DAHelper.cusSqlListWithTran(list, out msg) == 1;
        }
        //***********************
        //帐户结束
        //***********************        
    }
}
