/*
 * Reads and writes recurring plans in tbPlan, their dated occurrences in tbPlanItem and
 * per-category monthly budgets in tbBudget, all by building SQL strings for DAHelper.
 * Multi-statement changes go through DAHelper.cusSqlListWithTran, and each such method reports
 * success only when it returns 1. Paired writes keep a plan and its items in step: addPlanItem
 * bumps doSum as it inserts an item, setPlanDoed records the plan's doDate and marks the item done
 * together, and del and a rebuilding editPlan remove items along with the plan change. getByID
 * turns a row back into a PlanInfo through the NameValueCollection keys its constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.Specialized;
using System.Globalization;

namespace Selvetix.Finance.DataAccess
{
    /// <summary>
    /// 数据访问类（Data Access Layer）
    /// 财务管理－－计划管理
    /// </summary>
    public sealed class PlanDAL
    {
        #region Plan表级操作
        /// <summary>
        /// 添加计划
        /// </summary>
        /// <param name="p">需要添加的计划实例</param>
        /// <returns>成功返回计划ID，失败返回-1</returns>
        public static string add(PlanInfo p)
        {
            // The id comes from getPlanAddSql through its out parameter and is returned only when
            // the insert touches exactly one row; "-1" signals failure.
            string id;
            if (DAHelper.execNonQuery(getPlanAddSql(p, out id)) == 1)
                return id;
            else
                return "-1";
        }

        /// <summary>
        /// 获取添加计划的sql语句
        /// </summary>
        /// <param name="p"></param>
        /// <param name="planId">输出分配好的计划ID</param>
        /// <returns></returns>
        public static string getPlanAddSql(PlanInfo p, out string planId)
        {
            // Each call draws a fresh id from DAHelper.getID; the id goes only into the SQL and
            // the out parameter, and p.PlanID is left unchanged.
            planId = DAHelper.getID();//业务逻辑层无法分配ID，只能这里分配
            // Only Name and Remark pass through escText; a null EndDate becomes SQL null, dates
            // use the invariant 'yyyy/MM/dd HH:mm:ss' form, numbers use invariant formatting so
            // the decimal separator is always '.', and IsAutoDo renders as True or False.
            return "insert into tbPlan (PlanID,PlanName,PlanType,remark,Freq,BeginDate,EndDate,doTimes,AutoDo,PlanMoney,CateID,OccuPerID,AccMainID,AccOutID,pRecType,lastBuildTime) values ('"
                + planId + "','" + escText(p.Name) + "'," + p.PlanType + ",'" + escText(p.Remark) + "','" + p.Freq + "','" + p.BeginDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "'," + ((p.EndDate == null) ? "null" : ("'" + p.EndDate.Value.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"))
                + "," + p.DoTimes.ToString(CultureInfo.InvariantCulture) + "," + p.IsAutoDo + "," + p.Money.ToString(CultureInfo.InvariantCulture) + ",'" + p.CateID + "','"
                + p.OccuPerID + "','" + p.AccMainID + "','" + p.AccOutID + "'," + p.PRecType+",'"
                + p.LastBuildTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)+"');";
        }

        /// <summary>
        /// 删除计划
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public static bool del(string planId)
        {
            // Items are deleted before the plan inside one transaction, so either both go or
            // neither does and no item is left referring to a removed plan.
            List<string> sqlList = new List<string>();
            sqlList.Add("delete from tbPlanItem where planId='" + planId + "';");
            sqlList.Add("delete from tbPlan where planId='" + planId + "';");
            string errorMsg;
            return (DAHelper.cusSqlListWithTran(sqlList, out errorMsg) == 1);
        }

        /// <summary>
        /// 按类型查询，类型为all时查询所有类型
        /// </summary>
        /// <param name="planType"></param>
        /// <returns></returns>
        public static DataView getPlanByType(string planType)
        {
            // "all" drops the filter; any other value is spliced in unquoted, so it must be a
            // numeric plan type.
            string sql = "select * from tbPlan "
                        + ((planType=="all")? "" : (" where planType="+planType))
                        +" order by createTime desc;";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 获取有效的计划
        /// </summary>
        /// <returns></returns>
        public static DataView getPlanInEffect()
        {
            // planFlag 0 marks a plan as in effect, as documented on setPlanFlag.
            string sql = "select * from tbPlan where planFlag=0;";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// Loads one plan and rebuilds it as a PlanInfo, returning null when no row matches; the
        /// keys added below are the ones the PlanInfo constructor reads.
        /// </summary>
        public static PlanInfo getByID(string planId)
        {
            string sql = "select * from tbPlan where planId='" + planId + "';";
            DataRowView rv = DAHelper.getRowBySql(sql);
            if (rv == null)
                return null;
            NameValueCollection nvs = new NameValueCollection();
            nvs.Add("planId", rv["PlanID"].ToString());
            nvs.Add("name", rv["PlanName"].ToString());
            nvs.Add("type", rv["PlanType"].ToString());
            nvs.Add("remark", rv["remark"].ToString());
            nvs.Add("freq", rv["Freq"].ToString());
            nvs.Add("beginDate", rv["BeginDate"].ToString());
            // A database null turns into an empty string through ToString, so EndDate and doDate
            // are added only when set, which leaves them null in the resulting PlanInfo.
            if (rv["EndDate"].ToString() != string.Empty)
                nvs.Add("endDate", rv["EndDate"].ToString());
            if (rv["doDate"].ToString() != string.Empty)
                nvs.Add("doDate", rv["doDate"].ToString());
            nvs.Add("doTimes", rv["DoTimes"].ToString());
            nvs.Add("doSum", rv["doSum"].ToString());
            nvs.Add("autoDo", rv["AutoDo"].ToString());
            nvs.Add("money", rv["PlanMoney"].ToString());
            nvs.Add("cateId", rv["CateID"].ToString());
            nvs.Add("occuPerID", rv["OccuPerID"].ToString());
            nvs.Add("accMainId", rv["AccMainID"].ToString());
            nvs.Add("accOutId", rv["AccOutId"].ToString());
            nvs.Add("planFlag", rv["planFlag"].ToString());
            nvs.Add("pRecType", rv["pRecType"].ToString());
            nvs.Add("updateTime",rv["updateTime"].ToString());
            nvs.Add("lastBuildTime",rv["lastBuildTime"].ToString());
            return new PlanInfo(nvs);
        }

        /// <summary>
        /// 修改计划的有效性
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="flag">0 有效</param>
        /// <returns></returns>
        public static bool setPlanFlag(string planId, byte flag)
        {
            //关闭预算
            if (flag == 201)
            {
                // Flag 201 closes a budget; the plan must exist here, since p is used without a
                // null check.
                PlanInfo p = getByID(planId);
                // For a shared plan the main account is closed through AccountDAL.close and that
                // result is returned directly, so planFlag is not updated on this path; every
                // other plan falls through to the ordinary flag update.
                if (p.AccOutID == "share")
                {
                    string error;
                    return AccountDAL.close(p.AccMainID, out error);
                }
            }
            string sql = "update tbPlan set planFlag=" + flag + ",updateTime=now() where planId='" + planId + "';";
            return DAHelper.execNonQuery(sql) == 1;
        }

        /// <summary>
        /// 修改计划的LastBuildTime
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="lastBuildTime"></param>
        /// <returns></returns>
        public static bool setPlanLastBuildTime(string planId, DateTime lastBuildTime)
        {
            // The time of day is kept here, unlike plan items, which store only the date.
            string sql = "update tbPlan set lastBuildTime='" + lastBuildTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "' where planId='" + planId + "';";
            return DAHelper.execNonQuery(sql) == 1;
        }

        /// <summary>
        /// 编辑计划
        /// </summary>
        /// <param name="p"></param>
        /// <param name="isRe">是否需要全面接管计划重新制作条目</param>
        /// <returns></returns>
        public static bool editPlan(PlanInfo p,bool isRe)
        {
            List<string> sqlList = new List<string>();
            // PlanType, planFlag, doSum and doDate are not part of this update, so PlanType can
            // only be set at insert.
            sqlList.Add("update tbPlan set PlanName='" + escText(p.Name) + "',remark='" + escText(p.Remark) + "',Freq='" + p.Freq + "',BeginDate='" + p.BeginDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "',EndDate=" + ((p.EndDate == null) ? "null" : ("'" + p.EndDate.Value.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"))
                + ",doTimes=" + p.DoTimes.ToString(CultureInfo.InvariantCulture) + ",AutoDo=" + p.IsAutoDo + ",PlanMoney=" + p.Money.ToString(CultureInfo.InvariantCulture)
                + ",CateID='" + p.CateID + "',OccuPerID='" + p.OccuPerID + "',AccMainID='" + p.AccMainID 
                + "',AccOutID='" + p.AccOutID + "',pRecType=" + p.PRecType 
                + ",updateTime=now() where planId='" + p.PlanID + "';");
            if (isRe)
            {
                // A rebuild resets progress in the same transaction as the edit: the plan becomes
                // effective again, doDate and doSum clear, lastBuildTime goes to a far-past value
                // like the 1000-01-01 default in PlanInfo, and every item of the plan is deleted.
                sqlList.Add("update tbPlan set planFlag=0,doDate=null,doSum=0,lastBuildTime='1000/01/01 01:00:00' where planId='" + p.PlanID + "';");
                sqlList.Add("delete from tbPlanItem where planId='" + p.PlanID + "'");
            }
            string error;
            return DAHelper.cusSqlListWithTran(sqlList, out error) == 1;
        }

        /// <summary>
        /// Doubles single quotes so the text stays inside a SQL string literal; null stays null,
        /// and concatenating null yields an empty string in the SQL.
        /// </summary>
        private static string escText(string s)
        {
            return (s == null) ? null : s.Replace("'", "''");
        }
        #endregion

        #region PlanItem表级操作
        /// <summary>
        /// 增加条目
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="doDate"></param>
        /// <param name="isDo"></param>
        /// <returns></returns>
        public static string addPlanItem(string planId,DateTime doDate,bool isDo)
        {
            string id = DAHelper.getID();
            List<string> sqlList = new List<string>();
            // The item stores only the date part, and the insert and the doSum increment share one
            // transaction, so doSum grows by exactly one for each item this method adds.
            sqlList.Add("insert into tbPlanItem (planItemId,planID,doDate,isDo) values ('"
                + id + "','" + planId + "','" + doDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'," + isDo + ");");
            sqlList.Add("update tbPlan set doSum=doSum+1 where planId='" + planId + "';");
            string error;
            if (DAHelper.cusSqlListWithTran(sqlList, out error) != 1)
                return "-1";
            return id;
        }

        /// <summary>
        /// 是否有计划项
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public static bool hasPlanItem(string planId)
        {
            string sql = "select count(*) from tbPlanItem where planId='" + planId + "';";
            // The count arrives as a scalar and is parsed from its string form.
            int count = int.Parse(DAHelper.execScalar(sql).ToString());
            return count > 0;
        }

        /// <summary>
        /// 是否有日期的项目
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public static bool hasPlanItemByDate(string planId, DateTime date)
        {
            // Matches on the date alone, in the same 'yyyy/MM/dd' form addPlanItem stores.
            string sql = "select count(*) from tbPlanItem where planId='" + planId + "' and doDate=#"
                + date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "#;";
            int count = int.Parse(DAHelper.execScalar(sql).ToString());
            return count > 0;
        }
        /// <summary>
        /// 查询计划项
        /// </summary>
        /// <returns></returns>
        public static DataView getPlanItemNotDo()
        {
            // Lists every item not yet done across all plans, earliest due first, along with the
            // plan fields needed to show it.
            string sql = "select p.planId,p.planName,p.remark,p.planType,i.planItemId,i.doDate "
                + " from tbPlan p inner join tbPlanItem i on p.planId=i.planId where i.isDo=0 order by i.doDate asc";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 查询某个计划的所有计划项
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public static DataView getPlanItemByPlan(string planId)
        {
            string sql = "select * from tbPlanItem "
                        +" where planId='" + planId + "' order by doDate desc";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 查询计划项和计划的信息
        /// </summary>
        public static DataRowView getPlanItemForDo(string planItemId)
        {
            // The item's date is aliased itemDoDate because p.* already carries the plan's own
            // doDate column.
            string sql = "select p.*,i.planItemId,i.doDate as itemDoDate,i.isDo "
                        + " from tbPlan p inner join tbPlanItem i on p.planId=i.planId "
                        + " where i.planItemId='" + planItemId + "';";
            return DAHelper.getRowBySql(sql);
        }
        /// <summary>
        /// 修改计划项已操作与否
        /// </summary>
        /// <param name="planItemId"></param>
        /// <param name="isDo"></param>
        /// <returns></returns>
        public static bool setPlanItemDo(string planItemId, bool isDo)
        {
            string sql = "update tbPlanItem set isDo=" + isDo + " where planItemId='" + planItemId + "';";
            return DAHelper.execNonQuery(sql) == 1;
        }

        /// <summary>
        /// 计划操作的后续处理
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="itemId"></param>
        /// <param name="doDate"></param>
        /// <returns></returns>
        public static bool setPlanDoed(string planId, string itemId,string doDate)
        {
            List<string> sqlList = new List<string>();
            // doDate is used exactly as given, without reformatting; setting it and marking the
            // item done happen in one transaction.
            sqlList.Add("update tbPlan set doDate='" + doDate + "' where planId='" + planId + "';");
            sqlList.Add("update tbPlanItem set isDo=1 where planItemId='" + itemId + "';");
            string error;
            return DAHelper.cusSqlListWithTran(sqlList, out error) == 1;
        }
        /// <summary>
        /// 删除计划项
        /// </summary>
        /// <param name="planItemId"></param>
        /// <returns></returns>
        public static bool delPlanItemOne(string planItemId)
        {
            // Removes one item only; the plan's doSum is left unchanged.
            string sql = "delete from tbPlanItem where planItemId='" + planItemId + "';";
            return DAHelper.execNonQuery(sql) == 1;
        }
        #endregion

        #region Budget表级操作
        /// <summary>
        /// 获取所有预算条目，含尚未添加的
        /// </summary>
        /// <returns></returns>
        public static DataView getBudgetAll()
        {
            // The left join keeps every visible category even without a budget row, in which case
            // the b columns come back null; rows follow sortNo.
            string sql = "SELECT c.cateId,c.cateName,c.cateLevel,c.sortNo,c.parentId,c.cateType,b.* from tbCateInout c "
                +"left join tbBudget b on c.cateId=b.bcateId where c.isHide=false  order by sortNo asc";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 按类别ID查找，有则返回，无返回null
        /// </summary>
        /// <param name="cateId"></param>
        /// <returns></returns>
        public static DataRowView getBudgetByCate(string cateId)
        {
            string sql = "select * from tbBudget where bcateId='"+escText(cateId)+"'";
            return DAHelper.getRowBySql(sql);
        }
        /// <summary>
        /// 添加预算
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static bool addBudget(NameValueCollection v)
        {
            // cateId and m1 through m12 are read from v; a missing or empty month is written as
            // null through getM.
            string sql = "insert into tbBudget(bCateId,m1,m2,m3,m4,m5,m6,m7,m8,m9,m10,m11,m12) values('"
                + escText(v["cateId"]) + "'," + getM(v["m1"]) + "," + getM(v["m2"])
                + "," + getM(v["m3"]) + "," + getM(v["m4"]) + "," + getM(v["m5"])
                + "," + getM(v["m6"]) + "," + getM(v["m7"]) + "," + getM(v["m8"])
                + "," + getM(v["m9"]) + "," + getM(v["m10"]) + "," + getM(v["m11"])
                + "," + getM(v["m12"]) + ")";
            return DAHelper.execNonQuery(sql) == 1;
        }
        /// <summary>
        /// 更新预算
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static bool editBudget(NameValueCollection v)
        {
            // All twelve months are rewritten at once, so a month left empty in v is cleared to
            // null rather than kept.
            string sql = "update tbBudget set m1=" + getM(v["m1"]) + ",m2="
                + getM(v["m2"]) + ",m3=" + getM(v["m3"]) + ",m4=" + getM(v["m4"]) + ",m5=" + getM(v["m5"])
                + ",m6=" + getM(v["m6"]) + ",m7=" + getM(v["m7"]) + ",m8=" + getM(v["m8"]) + ",m9="+getM(v["m9"])
                + ",m10=" + getM(v["m10"]) + ",m11=" + getM(v["m11"]) + ",m12=" + getM(v["m12"])
                + " where bCateId='" + escText(v["cateId"]) + "';";
            return DAHelper.execNonQuery(sql) == 1;
        }
        /// <summary>
        /// Normalises a month amount for SQL: the text is parsed with NumberStyles.Float and the
        /// invariant culture and printed back invariantly, so "1e3" becomes 1000 and "12.50" stays
        /// 12.50; null or empty yields the literal null, and unparsable text throws
        /// FormatException.
        /// </summary>
        private static string getM(string m)
        {
            if (!string.IsNullOrEmpty(m))
                return decimal.Parse(m, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            return "null";
        }
        /// <summary>
        /// 查询预算的指定月份的金额
        /// </summary>
        /// <param name="cateId"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public static string getBudgetByMonth(string cateId, int month)
        {
            // month becomes part of the column name, so 3 reads m3, and only 1 to 12 name existing
            // columns.
            string sql = "select m" + month + " from tbBudget where bCateId='" + escText(cateId) + "';";
            object budget = DAHelper.execScalar(sql);
            // With no row or an empty value, the method falls back to the sum of that month over
            // the category's direct child categories.
            if ((budget == null) || (budget.ToString() == string.Empty))
            {
                //查询其下级是否有费用，有则统计（一级计划时，设定的预算在二级上！）
                sql = "select sum(m" + month + ") from tbBudget where bCateId  in(select cateId from tbCateInOut where  parentId='" + escText(cateId) + "')";//数据库的bcateid都是非null
                return DAHelper.execScalar(sql).ToString();
            }
            else
            {
                return budget.ToString();
            }
        }
        #endregion
    }
}
