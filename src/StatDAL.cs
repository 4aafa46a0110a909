/*
 * Builds Access-style SQL text for income and expense statistics over tbRecord, runs it through
 * DAHelper, and returns either a single decimal total or a DataView of grouped sums. Each query is
 * assembled by string concatenation: dates become #...# literals formatted with the invariant
 * culture, free-text ids go through sqlText and numeric ids through sqlNumber. Passing the string
 * "all" for a person or record type drops that filter. The noClaimsDebt fragments exclude four
 * category ids unless a caller asks to include them. The methods share no state and can be called
 * in any order.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

namespace Selvetix.Finance.DataAccess
{
    public sealed class StatDAL
    {
        #region sql statement

        /// <summary>
        /// Starts with " and " because it is appended after an existing WHERE condition; it
        /// excludes four cateId values in queries that use tbRecord without an alias.
        /// </summary>
        public const string noClaimsDebt = " and cateId<>'-41' and cateId<>'-45' and cateId<>'-51' and cateId<>'-53' ";
        /// <summary>
        /// Same exclusions, qualified with alias c for queries that join tbCateInOut as c; c.cateId
        /// is whatever record column the join binds, so in getStatByOneLevPer it filters the
        /// first-level id.
        /// </summary>
        public const string noClaimsDebt_c = " and c.cateId<>'-41' and c.cateId<>'-45' and c.cateId<>'-51' and c.cateId<>'-53' ";

        /// <summary>
        /// Doubles every single quote so the value stays inside the surrounding '...' literal, e.g.
        /// a'b becomes a''b; null stays null, which concatenation renders as empty, giving ''.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static string sqlNumber(string value)
        {
            long number;
            // NumberStyles.Integer allows surrounding whitespace and a sign, so " +7" is emitted
            // as 7.
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            // Non-integers and null become the NULL literal; a comparison such as recType=NULL is
            // never true in SQL, so the query returns no rows instead of failing.
            return "NULL";
        }

        #endregion

        #region Person Index

        public static decimal perInStat(string perID, DateTime startDate, DateTime endDate)
        {
            // Only the exact string "all" drops the person filter; any other value, including an
            // empty string, filters on that OccuPerID.
            string perIDStatement = perID == "all" ? "" : " and OccuPerID='" + sqlText(perID) + "'";
            // Both date bounds are inclusive; the invariant culture keeps '/' and ':' as written
            // instead of using culture separators. Income counts only categories with cateType=1,
            // and '-205' is excluded on top of noClaimsDebt.
            string sql = "SELECT sum(RecInDef) FROM tbRecord WHERE OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "#  and cateId<>'-205'" + perIDStatement + noClaimsDebt + " and cateId in (select cateId from tbCateInOut where cateType=1);";
            string result = DAHelper.execScalar(sql).ToString();
            // SUM over no matching rows yields DBNull, whose ToString is empty, so the method
            // returns 0 rather than parsing.
            if (string.IsNullOrEmpty(result))
                return 0;
            return decimal.Parse(result);
        }
        public static decimal perOutStat(string perID, DateTime startDate, DateTime endDate)
        {
            string perIDStatement = perID == "all" ? "" : " and OccuPerID='" + sqlText(perID) + "'";
            // Mirrors perInStat for expenses: sums RecOutDef over cateType=0 and excludes '-206'
            // instead of '-205'.
            string sql = "SELECT sum(RecOutDef) FROM tbRecord WHERE OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "#  and cateId<>'-206' " + perIDStatement + noClaimsDebt + " and cateId in (select cateId from tbCateInOut where cateType=0);";
            string result = DAHelper.execScalar(sql).ToString();
            if (string.IsNullOrEmpty(result))
                return 0;
            return decimal.Parse(result);
        }

        /// <summary>
        /// 用于个人收支统计,返回该时间段的所有收支记录
        /// </summary>
        public static DataView getPerInOutStat(DateTime startDate, DateTime endDate, string recType, bool isIncDebt)
        {
            // The subquery filters record rows through the category join first; the outer left
            // join then adds the person name, so rows whose occuPerId has no tbPerOrg match keep a
            // null perOrgName. Grouping by person and the cateId triple gives one row per person
            // per category.
            string sql = "select sum(RecoutDef) as outSum, sum(RecInDef) as inSum, cateId, cateId1,cateId2,r.occuPerId,p.perOrgName from (select d.* from TBRecord d inner join tbCateInOut c on d.cateId=c.cateId  where c.cateType<200  and c.cateId<>'-205' and c.cateId<>'-206' " + (isIncDebt?"":noClaimsDebt_c) + (recType == "all" ? "" : " and recType=" + sqlNumber(recType)) + " and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "#) as  r  left join tbPerOrg p  on r.occuPerID=p.perOrgId  group by r.occuperId,cateId,cateId1,cateId2,p.perOrgName;";

            return DAHelper.getDvBySql(sql);
        }

        /// <summary>
        /// 获取一个特定的类别的收入或者支出
        /// </summary>
        public static decimal getInOrOutByCateId(string cateID, DateTime startDate, DateTime endDate, bool isIn)
        {
            // Matches either cateId1 or cateId2, so cateID may be a first- or second-level id;
            // unlike perInStat, no person, cateType or exclusion filter applies.
            string sql = "SELECT sum(" + (isIn ? "RecInDef" : "RecOutDef") + ") FROM tbRecord WHERE  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and  (cateId1='" + sqlText(cateID) + "' or cateId2='" + sqlText(cateID) + "');";
            string result = DAHelper.execScalar(sql).ToString();
            if (string.IsNullOrEmpty(result))
                return 0;
            return decimal.Parse(result);
        }

        #endregion

        #region Stat By cateIn&cateOut

        /// <summary>
        /// 返回某个一级岗位一段时间内的支出/收入统计
        /// </summary>
        public static DataView getStatByOneLevPer(string perId, DateTime startDate, DateTime endDate, bool isIn, string recType, bool isIncDebt)
        {
            // Joining on cateId1 rolls the sums up by first-level category, and isIn picks both
            // the amount column and cateType. The "is not null" test drops records with no amount
            // on that side. First-level ids '-201', '-205' and '-206' are left out.
            string sql = "select sum(" + (isIn ? "RecInDef" : "RecOutDef") + ") as sSum,cateId1,c.cateName FROM TBRecord r  inner join tbCateInout c on c.cateId=r.cateId1  where " + (isIn ? "recInDef" : "recOutDef") + " is not null and  c.cateType=" + (isIn ? "1" : "0") + "  and cateId1<>'-201' " + (isIncDebt?"":noClaimsDebt_c) + " and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# " + (recType == "all" ? "" : " and r.recType=" + sqlNumber(recType)) + (perId == "all" ? "" : " and occuPerId='" + sqlText(perId) + "'") + " and cateId1<>'-205' and cateId1<>'-206'  group by cateId1,cateName;";

            DataView dv = DAHelper.getDvBySql(sql);
            // Sorting happens on the DataView after the query, putting the smallest totals first.
            dv.Sort = "sSum asc";
            return dv;
        }
        /// <summary>
        /// 返回一段时间内的收支情况
        /// </summary>
        public static DataView getInOutStat(DateTime startDate, DateTime endDate, string perId, string recType, bool isIncDebt)
        {
            // Same filters as getPerInOutStat, but grouped only by the cateId triple, so all
            // selected people are summed together.
            string sql = "select sum(RecoutDef) as outSum,sum(RecInDef) as inSum,r.cateId,cateId1,cateid2  from TBRecord r inner join tbCateInout c on c.cateId=r.cateId  where c.cateType<200   and r.cateId<>'-205' and r.cateId<>'-206' " + (isIncDebt ? "" : noClaimsDebt_c) + (perId == "all" ? "" : "and OccuPerID='" + sqlText(perId) + "' ") + (recType == "all" ? "" : " and r.recType=" + sqlNumber(recType)) + " and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# group by r.cateId,cateId1,cateId2;";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 按一级分类返回一段时间内的支出/收入统计
        /// </summary>
        public static DataView getInOutStatByCateLevOne(string cateId, DateTime startDate, DateTime endDate, string perId, string recType)
        {
            // Restricts to records whose cateId1 equals cateId; noClaimsDebt_c is always applied
            // because there is no isIncDebt flag.
            string sql = "select sum(RecoutDef) as outSum,sum(RecInDef) as inSum,r.cateId,cateId1,cateid2  from TBRecord r inner join tbCateInout c on c.cateId=r.cateId  where c.cateType<200  and r.cateId1='" + sqlText(cateId) + "' " + noClaimsDebt_c + (recType == "all" ? "" : " and r.recType=" + sqlNumber(recType)) + (perId == "all" ? "" : " and OccuPerID='" + sqlText(perId) + "' ") + " and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "#  and r.cateId<>'-205' and r.cateId<>'-206' group by r.cateId,cateId1,cateId2;";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 按年统计一年内的各月收入支出情况
        /// </summary>
        public static DataView getInOutStatByYear(string perId,string yearName, string recType, bool isIncDebt)
        {
            // stDate months are not zero-padded, so a text sort puts month 10 before month 3. A
            // non-integer yearName becomes NULL through sqlNumber and yields no rows. The full
            // expression is repeated in GROUP BY because the alias is not usable there.
            string sql = "select sum(RecoutDef) as outSum,sum(RecInDef) as inSum, cstr(year(occuDate))+'-'+cstr(month(occuDate)) as stDate,r.cateId,cateId1,cateid2  from TBRecord r inner join tbCateInout c on c.cateId=r.cateId  where c.cateType<200  and r.cateId<>'-205' and r.cateId<>'-206'  " + (isIncDebt?"":noClaimsDebt_c) + (recType == "all" ? "" : " and r.recType=" + sqlNumber(recType)) + (perId == "all" ? "" : " and occuPerId='" + sqlText(perId) + "' ") + " and year(occuDate)=" + sqlNumber(yearName) + " group by  cstr(year(occuDate))+'-'+cstr(month(occuDate)),r.cateId,cateId1,cateId2;";
            return DAHelper.getDvBySql(sql);
            
        }
        /// <summary>
        /// 统计一段时间内的收支情况
        /// </summary>
        public static DataView getInOutStatByMonth(string perId, DateTime startDate, DateTime endDate, string recType, bool isIncDebt)
        {
            // Groups only by month, so each row totals every qualifying category in that month.
            string sql = "select sum(RecoutDef) as outSum,sum(RecInDef) as inSum, cstr(year(occuDate))+'-'+cstr(month(occuDate)) as stDate  from TBRecord r inner join tbCateInout c on c.cateId=r.cateId  where c.cateType<200  and r.cateId<>'-205' and r.cateId<>'-206' " + (isIncDebt ? "" : noClaimsDebt_c) + (recType == "all" ? "" : " and r.recType=" + sqlNumber(recType)) + (perId == "all" ? "" : " and OccuPerID='" + sqlText(perId) + "' ") + " and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# group by  cstr(year(occuDate))+'-'+cstr(month(occuDate))";
            return DAHelper.getDvBySql(sql);
            
        }
        /// <summary>
        /// 返回一段时间内每个月份、类别的收支情况
        /// </summary>
        public static DataView getInOutListByMonth(string perId, DateTime startDate, DateTime endDate, string recType, bool isIncDebt)
        {
            // Groups by month and the cateId triple, giving one row per category per month.
            string sql = "select sum(RecoutDef) as outSum,sum(RecInDef) as inSum,r.cateId,cateId1,cateId2,cstr(year(occuDate))+'-'+cstr(month(occuDate)) as stDate  from TBRecord r inner join tbCateInout c on c.cateId=r.cateId  where c.cateType<200  and r.cateId<>'-205' and r.cateId<>'-206' " + (isIncDebt ? "" : noClaimsDebt_c) + (recType == "all" ? "" : " and recType=" + sqlNumber(recType)) + (perId == "all" ? "" : " and OccuPerID='" + sqlText(perId) + "' ") + " and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# group by  cstr(year(occuDate))+'-'+cstr(month(occuDate)),r.cateId,cateId1,cateId2;";

            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 返回一段时间内每个月份的收支情况
        /// </summary>
        public static DataView getInOutStatByMonthAndAcc(string accId,DateTime startDate, DateTime endDate)
        {
            // An empty accId sums RecOutDef/RecInDef over the statistics categories; any other
            // value sums RecOut/RecIn for that account with no category filter. A null accId is
            // not "", so it takes the account branch and sqlText(null) yields accId=''.
            string sql = "select sum(" + (accId == "" ? "RecOutDef" : "Recout") + ") as outSum,sum(" + (accId == "" ? "RecInDef" : "RecIn") + ") as inSum, cstr(year(occuDate))+'-'+cstr(month(occuDate)) as stDate  from TBRecord r inner join tbCateInout c on c.cateId=r.cateId  where  " + (accId == "" ? " c.cateType<200  and r.cateId<>'-205' and r.cateId<>'-206' " : " accId='" + sqlText(accId) + "' ") + " and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# group by  cstr(year(occuDate))+'-'+cstr(month(occuDate))";

            return DAHelper.getDvBySql(sql);
        }

        #endregion

        #region Stat By Account
        /// <summary>
        /// 返回一段时间内cateOut和cateIn的统计
        /// </summary>
        public static DataView getAccInOutStat(string accId, DateTime startDate, DateTime endDate)
        {
            // Uses the per-account RecOut/RecIn amounts with no cateType or exclusion filter, so
            // every category recorded on the account counts.
            string sql = "select sum(Recout) as outSum,sum(RecIn) as inSum,r.cateId,cateId1,cateid2  from TBRecord r inner join tbCateInout c on c.cateId=r.cateId  where  r.accId='" + sqlText(accId) + "'  and occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# group by r.cateId,cateId1,cateId2;";

            return DAHelper.getDvBySql(sql);

        }

        /// <summary>
        /// 按帐户统计
        /// </summary>
        public static DataView getAccStat(DateTime startDate, DateTime endDate)
        {
            // tbAccount is the left side, so every account appears once even if it has no records
            // in the range; such accounts get null outSum and inSum. The inner sums span all
            // categories.
            string sql = "select s.*,a.accName,a.balance,a.moneyName,a.beginDate,a.accType,a.ownerID,a.accFlag from tbAccount a left join  (SELECT sum(Recout) AS outSum, sum(RecIn) AS inSum,accId  FROM  TBRecord where  occuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# GROUP BY accId) as s on a.accId=s.accId";

            return DAHelper.getDvBySql(sql);
        }

        #endregion
    }
}
