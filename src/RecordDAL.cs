/*
 * Records account money movements in tbRecord and keeps two things in step with every insert, edit
 * or delete. One is the account's Balance and Total in tbAccount. The other is the running
 * accBalance and accQuantity stored on each later row of the same account. Each business operation
 * (transfer, claim, debt, asset, investment, insurance) builds a list of SQL strings from
 * getTransferInAccSql, getTransferOutAccSql and getAddSqlStr, then hands the whole list to
 * DAHelper.cusSqlListWithTran. Edits and deletes first back the old row's effect out of later rows
 * and the account, then apply the new one. Running balances are read from the database while a
 * list is being built, before any statement in it runs. Queries use #...# date literals in
 * invariant yyyy/MM/dd HH:mm:ss form, with text passed through toSqlText and numeric filters
 * through toSqlNumber.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Collections.Specialized;
using System.Collections;
using System.Data.OleDb;
using System.Data.Common;
using System.Globalization;


namespace Selvetix.Finance.DataAccess
{
	/// <summary>
	/// 流水记录数据操作类
	/// </summary>
	public sealed class RecordDAL
	{
		#region 记录操作相关

		/// <summary>
		/// 转账入账操作
		/// </summary>
		/// <param name="inRec">入账记录</param>
		/// <param name="msg">操作返回的消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool inAcc(RecordInfo inRec, out string msg)
		{
			// The batch is the inflow record's statements from getAddSqlStr plus a Balance
			// increase by inRec.RecIn on that record's account.
			List<string> inAcc = new List<string>(getTransferInAccSql(inRec));
			// Only a return of exactly 1 from cusSqlListWithTran is treated as success; every
			// other value gives false.
			return DAHelper.cusSqlListWithTran(inAcc, out msg) == 1;
		}

		/// <summary>
		/// 出账操作
		/// </summary>
		/// <param name="outRec">出账记录</param>
		/// <param name="msg">操作消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool outAcc(RecordInfo outRec, out string msg)
		{
			// outRec.RecOut must be set, because it is both the amount written into the new row
			// and the sum taken from the account Balance.
			List<string> outAcc = new List<string>(getTransferOutAccSql(outRec));
			return DAHelper.cusSqlListWithTran(outAcc, out msg) == 1;
		}

		/// <summary>
		/// 转账操作
		/// </summary>
		/// <param name="inRec">入账记录</param>
		/// <param name="outRec">出账记录</param>
		/// <param name="msg">操作消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool transAcc(RecordInfo inRec, RecordInfo outRec, out string msg)
		{
			// The inflow statements come first and the outflow ones after. Each record's prior
			// balance was read while its statements were built, so both reads see the database as
			// it stood before the batch.
			List<string> inAcc = new List<string>(getTransferInAccSql(inRec));
			inAcc.AddRange(getTransferOutAccSql(outRec));
            return DAHelper.cusSqlListWithTran(inAcc, out msg) == 1;
		}

		/// <summary>
		/// 应收款入账操作
		/// </summary>
		/// <param name="inRec">入账记录</param>
		/// <param name="claimsRec">应收账入账记录</param>
		/// <param name="msg">操作消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool claimsIn(RecordInfo inRec, RecordInfo claimsRec, bool isClose, out string msg)
		{
			// inRec is booked as an inflow and claimsRec as an outflow, each on its own account,
			// in that order.
			List<string> claimsIn = new List<string>(getTransferInAccSql(inRec));
			claimsIn.AddRange(getTransferOutAccSql(claimsRec));
			// When isClose is true, the statements from AccountDAL.getCloseAccSql for claimsRec's
			// account are appended last, so they run after that account's balance change.
			if (isClose)
			{
				claimsIn.AddRange(AccountDAL.getCloseAccSql(claimsRec.AccID));
			}
			return DAHelper.cusSqlListWithTran(claimsIn, out msg) == 1;

		}

		/// <summary>
		/// 应收账新增操作
		/// </summary>
		/// <param name="outRec">出账记录</param>
		/// <param name="claimsRec">应收账记录</param>
		/// <param name="msg">操作消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool claimsAdd(RecordInfo outRec, RecordInfo claimsRec, out string msg)
		{
			// The reverse pairing of claimsIn: claimsRec is booked as an inflow and outRec as an
			// outflow, with no closing step.
			List<string> claimsAdd = new List<string>(getTransferInAccSql(claimsRec));
			claimsAdd.AddRange(getTransferOutAccSql(outRec));
			return DAHelper.cusSqlListWithTran(claimsAdd, out msg) == 1;
		}

		/// <summary>
		/// 应付账出账操作
		/// </summary>
		/// <param name="debtRec">应付账记录</param>
		/// <param name="outRec">出账记录</param>
		/// <param name="msg">操作消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool debtOut(RecordInfo debtRec, RecordInfo outRec, bool isClose, out string msg)
		{
			// Both records are booked as outflows, debtRec on its account and outRec on its own,
			// so each needs RecIn null and RecOut set.
			List<string> debtOut = new List<string>(getTransferOutAccSql(debtRec));
            debtOut.AddRange(getTransferOutAccSql(outRec));
            if (isClose)
            {
                // Closing targets debtRec's account and is appended after both outflows.
                debtOut.AddRange(AccountDAL.getCloseAccSql(debtRec.AccID));
            }
            return DAHelper.cusSqlListWithTran(debtOut, out msg) == 1;
		}

		/// <summary>
		/// 应付账新增操作
		/// </summary>
		/// <param name="debtRec">应付账记录</param>
		/// <param name="inRec">入账记录</param>
		/// <param name="msg">操作消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool debtAdd(RecordInfo debtRec, RecordInfo inRec, out string msg)
		{
            // Both records are booked as inflows, each adding its RecIn to its own account
            // Balance.
            List<string> debtAdd = new List<string>(getTransferInAccSql(debtRec));
            debtAdd.AddRange(getTransferInAccSql(inRec));
            return DAHelper.cusSqlListWithTran(debtAdd, out msg) == 1;
		}

		/// <summary>
		/// 大额资产交费
		/// </summary>
		/// <param name="bigAssetsRec">大额资产记录</param>
		/// <param name="outRec">出账记录</param>
		/// <param name="msg">操作信息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool bigAssetsPay(RecordInfo bigAssetsRec, RecordInfo outRec, out string msg)
		{
			// The asset record is added through getAddSqlStr directly and its account update is
			// written here, so bigAssetsRec must carry RecIn.
			List<string> bigRecPay = new List<string>(getTransferOutAccSql(outRec));
			bigRecPay.AddRange(getAddSqlStr(bigAssetsRec));
			// RecIn is formatted with the invariant culture, so a value such as 1234.5 is written
			// with a dot whatever the machine culture is.
			bigRecPay.Add("update tbAccount set Balance=balance+" + Convert.ToString(bigAssetsRec.RecIn, CultureInfo.InvariantCulture)
				+ ",UpdateTime=Now() where accId='" + bigAssetsRec.AccID + "';");
			return DAHelper.cusSqlListWithTran(bigRecPay, out msg) == 1;
		}

		/// <summary>
		/// 大额资产偿还
		/// </summary>
		/// <param name="bigAssetsRec">大额资产记录</param>
		/// <param name="inRec">入账记录</param>
		/// <param name="msg">操作信息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool bigAssetsOut(RecordInfo bigAssetsRec,RecordInfo inRec ,out string msg)
		{
			// inRec is booked as an ordinary inflow before the asset record's row and its shift of
			// later rows.
			List<string> bigAssetsOut = new List<string>(getTransferInAccSql(inRec));
            bigAssetsOut.AddRange(getAddSqlStr(bigAssetsRec));
			// After the asset record is added, the account's Balance and Total are set to zero
			// outright rather than reduced by the record's amount. The account is then closed by
			// the statements appended next.
			bigAssetsOut.Add("update tbAccount set Balance=0,Total=0,UpdateTime=Now() where accId='"
                + bigAssetsRec.AccID + "';");
			bigAssetsOut.AddRange(AccountDAL.getCloseAccSql(bigAssetsRec.AccID));
            return DAHelper.cusSqlListWithTran(bigAssetsOut, out msg) == 1;
		}

		/// <summary>
		/// 投资买入
		/// </summary>
		/// <param name="investRec">投资记录</param>
		/// <param name="outRec">出账记录</param>
		/// <param name="msg">操作信息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool investIn(RecordInfo investRec, RecordInfo outRec, out string msg)
		{
			// outRec pays for the purchase first; the investment record follows as an inflow on
			// the investment account.
			List<string> investIn = new List<string>(getTransferOutAccSql(outRec));
            investIn.AddRange(getAddSqlStr(investRec));
			// Balance rises by investRec.RecIn and Total by investRec.Quantity, so both must have
			// values for the statement to be complete.
			investIn.Add("update tbAccount set Balance=Balance+" + Convert.ToString(investRec.RecIn, CultureInfo.InvariantCulture)
			             +",total=total+"+investRec.Quantity.ToString()
                         + ",updateTime=now() where accId='" + investRec.AccID + "';");
            return DAHelper.cusSqlListWithTran(investIn, out msg) == 1;
		}

		/// <summary>
		/// 投资卖出
		/// </summary>
		/// <param name="investRec">投资记录</param>
		/// <param name="inRec">入账记录</param>
		/// <param name="msg">操作信息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool investOut(RecordInfo investRec,RecordInfo inRec ,bool isClose,out string msg)
		{
            // inRec receives the sale proceeds as an inflow before the investment record is added.
            List<string> investout = new List<string>(getTransferInAccSql(inRec));
            investout.AddRange(getAddSqlStr(investRec));
            // Here the investment record is an outflow. RecIn must be null, because getAddSqlStr
            // treats any record with RecIn set as an inflow. Balance then falls by RecOut and
            // Total by Quantity.
            investout.Add("update tbAccount set Balance=Balance-" + Convert.ToString(investRec.RecOut, CultureInfo.InvariantCulture)
                 + ",total=total-" + investRec.Quantity.ToString()
                + ",updateTime=now() where accId='" + investRec.AccID + "';");
            if (isClose)
            {
                // Closing the investment account is optional and comes after its Balance and Total
                // changes.
                investout.AddRange(AccountDAL.getCloseAccSql(investRec.AccID));
            }
            return DAHelper.cusSqlListWithTran(investout, out msg) == 1;
		}

		/// <summary>
		/// 保险赔付
		/// </summary>
		/// <param name="insureRec">保险记录</param>
		/// <param name="outRec">出账记录</param>
		/// <param name="msg">操作消息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool insureOut(RecordInfo insureRec, RecordInfo outRec,out string msg)
		{
            // outRec is booked as an outflow first, then insureRec as an inflow on its own
            // account.
            List<string> insure = new List<string>(getTransferOutAccSql(outRec));
            insure.AddRange(getTransferInAccSql(insureRec));
            return DAHelper.cusSqlListWithTran(insure, out msg) == 1;
		}

		/// <summary>
		/// 获得公共操作SQL语句
		/// </summary>
		/// <param name="r">记录</param>
		/// <returns>相关的SQL语句</returns>
		public static IList<string> getAddSqlStr(RecordInfo r)
		{
            // A record counts as an outflow exactly when RecIn is null. RecOut is then required,
            // because its value is unwrapped to compute the running balance.
            bool isOut = r.RecIn == null;
            // Quantity is optional; when it is null, accQuantity is written as null and later rows
            // keep their accQuantity.
            bool isNoHasQuan = r.Quantity == null;
            // Finds the running balance and quantity of the newest row of this account at or
            // before OccuDate. Rows with the same OccuDate count as earlier, and an account with
            // no such row starts from 0 and 0.
            var recBalanceInfo = getAccBalanceForRecord(r.AccID, r.OccuDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            // Example: a prior accBalance of 100 with RecOut 30 gives 70 for the new row, while
            // RecIn 30 would give 130.
            decimal recBalance = isOut ? recBalanceInfo[0] - (decimal)r.RecOut
                  : recBalanceInfo[0] + (decimal)r.RecIn;

            // The first statement inserts the new row and the second shifts every later row of the
            // account by the same amount.
            List<string> sqlstr = new List<string>();
            // CateID takes CateID2 when one is set, otherwise CateID1. RecordID comes from
            // DAHelper.getID. accQuantity is the prior quantity, cast to int, plus or minus
            // Quantity; for example, a prior 5 with an inflow of 3 gives 8.
            sqlstr.Add("insert into tbRecord (RecordID,AccID,CateID,CateID1,CateID2,RecIn,RecOut,RecInDef,RecOutDef,Quantity,OccuDate,OccuPerID,doType,doId,isMain,Remark,accBalance,accQuantity,recType) values ('"
                + DAHelper.getID() + "','"
                + r.AccID + "','"
                + (String.IsNullOrEmpty(r.CateID2) ? r.CateID1 : r.CateID2) + "','"
                + r.CateID1 + "','"
                + r.CateID2 + "',"
                + (isOut ? "null" : r.RecIn.Value.ToString(CultureInfo.InvariantCulture))
                + "," + (r.RecOut == null ? "null" : r.RecOut.Value.ToString(CultureInfo.InvariantCulture))
                + "," + (r.RecInDef == null ? "null" : r.RecInDef.Value.ToString(CultureInfo.InvariantCulture)) + ","
                + (r.RecOutDef == null ? "null" : r.RecOutDef.Value.ToString(CultureInfo.InvariantCulture)) + ","
                + (isNoHasQuan ? "null" : r.Quantity.ToString()) + ",'"
                + r.OccuDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "','"
                + r.OccuPerID + "',"
                + ((int)r.DoType).ToString("D") + ",'"
                + r.DoID + "',"
                + r.IsMain + ",'"
                + toSqlText(r.Remark) + "',"
                + recBalance.ToString(CultureInfo.InvariantCulture) + ","
                + (isNoHasQuan ? "null" : (isOut? ((int)recBalanceInfo[1] - r.Quantity.Value).ToString(CultureInfo.InvariantCulture) : ((int)recBalanceInfo[1] + r.Quantity.Value).ToString(CultureInfo.InvariantCulture))) + ","
                + ((int)r.RecType).ToString("D") + ");");
            // Only rows with OccuDate strictly after the new one are shifted. Rows sharing its
            // OccuDate were counted as earlier by the balance lookup, so they keep their values.
            // Example: with RecOut 30, a later row holding 200 becomes 170.
            sqlstr.Add("update tbRecord set accBalance=accBalance"
                + (isOut ? "-" + r.RecOut.Value.ToString(CultureInfo.InvariantCulture) : "+" + r.RecIn.Value.ToString(CultureInfo.InvariantCulture))
                + (isNoHasQuan ? "" : (",accQuantity=accQuantity" + (isOut ? "-" : "+") + r.Quantity.ToString()))
                + " where accId='" + r.AccID + "' and occuDate>#" + r.OccuDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "#;");
            return sqlstr;
		}

		/// <summary>
		/// 转账入账操作的SQL
		/// </summary>
		/// <param name="inRec">入账记录</param>
		/// <returns>操作入账操作的SQL</returns>
		public static IList<string> getTransferInAccSql(RecordInfo inRec)
		{
			// getAddSqlStr's statements come first, then the Balance increase by RecIn on the same
			// account, so inRec.RecIn must be set.
			List<string> sql = new List<string>();
			sql.AddRange(getAddSqlStr(inRec));
			sql.Add("update tbAccount set Balance=Balance+" + Convert.ToString(inRec.RecIn, CultureInfo.InvariantCulture)
				+ ",updateTime=now() where accId='" + inRec.AccID + "';");
			return sql;

		}

		/// <summary>
		/// 转账出账操作的SQL
		/// </summary>
		/// <param name="outRec">出账记录</param>
		/// <returns>转账出账操作的SQL</returns>
		public static IList<string> getTransferOutAccSql(RecordInfo outRec)
		{
			// getAddSqlStr's statements come first, then the Balance decrease by RecOut on the
			// same account, so outRec.RecOut must be set.
			List<string> sql = new List<string>();
			sql.AddRange(getAddSqlStr(outRec));
			sql.Add("update tbAccount set Balance=Balance-" + Convert.ToString(outRec.RecOut, CultureInfo.InvariantCulture)
				+ ",updateTime=now() where accId='" + outRec.AccID + "';");
			return sql;
		}
		#endregion

		#region 查询

		/// <summary>
		/// 按账户和时间查询相关记录
		/// </summary>
		/// <param name="accId">账户ID</param>
		/// <param name="_date">时间</param>
		/// <returns>查询结果集</returns>
		public static DataView getRecByAccAndDate(string accId, DateTime[] _date)
		{ 
			// _date must hold at least two entries: the first is the inclusive start and the
			// second the inclusive end.
			string sql="select * from tbRecord where  accId='" + toSqlText(accId) + "' and OccuDate>=#"
				+ _date[0].ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# and occuDate<=#"
				+ _date[1].ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# ;";
			return DAHelper.getDvBySql(sql);
		}

		/// <summary>
		/// 根据账户和时间获得余额
		/// </summary>
		/// <param name="accId">账户ID</param>
		/// <param name="dateStr">时间</param>
		/// <returns>相应余额</returns>
		public static decimal[] getAccBalanceForRecord(string accId, string dateStr)
		{
			// dateStr is parsed with the current culture and rewritten in the invariant form. The
			// newest row at or before that moment wins, with createTime breaking ties on the same
			// OccuDate.
			string sql = "select top 1 accBalance,accQuantity from tbRecord where  accId='"
				+ toSqlText(accId) + "' and OccuDate<=#" + DateTime.Parse(dateStr).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# order by occuDate desc,createTime desc;";
			DataRowView r = DAHelper.getRowBySql(sql);
            // Index 0 holds the running balance and index 1 the running quantity; both stay 0 when
            // the account has no earlier row.
            decimal[] rslt = new decimal[] { 0, 0 };
			if (r == null)
			{
				return rslt;
			}
			// accBalance is unboxed straight to decimal, so the column must hold a non-null
			// decimal on the found row.
			rslt[0] = (decimal)r["accBalance"];
			// A null accQuantity becomes an empty string here and leaves the quantity at 0.
			string quan = r["accQuantity"].ToString();
			if (quan != string.Empty)
			{
				rslt[1] = decimal.Parse(quan);
			}
			return rslt;
			
		}

		/// <summary>
		/// 根据账户和时间获得余额
		/// </summary>
		/// <param name="accId">账户ID</param>
		/// <param name="dateStr">时间</param>
		/// <returns>相应余额</returns>
		public static decimal[] getAccBalanceForRecord(string recId,string accId, string dateStr,string cTime)
		{
			// The record being edited is skipped. The winner is the newest row strictly before
			// dateStr, or on that same date with createTime at or before cTime. This places the
			// edited record at its new date while keeping its original creation order among rows
			// that share the date.
			string sql = "select top 1 accBalance,accQuantity from tbRecord where  accId='"
				+ toSqlText(accId) + "'and recordId<>'"+toSqlText(recId)+"' and (OccuDate<#" + DateTime.Parse(dateStr).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# or (occuDate=#" + DateTime.Parse(dateStr).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and createTime<=#" + DateTime.Parse(cTime).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "#)) order by occuDate desc,createTime desc;";
			DataRowView r = DAHelper.getRowBySql(sql);
			// Empty and null handling matches the two-argument overload: 0 and 0 when nothing
			// earlier exists.
			decimal[] rslt = new decimal[] { 0, 0 };
			if (r == null)
			{
				return rslt;
			}
			rslt[0] = (decimal)r["accBalance"];
			string quan = r["accQuantity"].ToString();
			if (quan != string.Empty)
			{
				rslt[1] = decimal.Parse(quan);
			}
			return rslt;
		}


		/// <summary>
		/// 查询某账号的相关记录
		/// </summary>
        /// <param name="accId">某账号(如果是00,查全部)</param>
		/// <param name="startDate">开始时间</param>
		/// <param name="endDate">结束时间</param>
		/// <returns>查询结果集</returns>
        public static DataView getRecByAccID(string accId, DateTime startDate, DateTime endDate, string recType)
        {
			// The inner query filters tbRecord and left-joins tbPerOrg for the person name, so
			// rows without a person stay. The outer inner join drops rows whose cateID has no
			// tbCateInout entry. recType "all" skips the type filter; any other recType goes
			// through toSqlNumber and so must be numeric. An empty accId drops the account filter.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select recordId,cateId,recIn,recOut,quantity,occuDate,accBalance,accQuantity,occuPerID,r.Remark,r.createTime,p.perOrgName from tbRecord r left join tbPerOrg p  "
				+ "on r.occuPerID=p.perOrgId where  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# "
                + (recType=="all"? "" : " and recType="+toSqlNumber(recType))
				+ (accId == string.Empty ? "" : (" and r.accId='" + toSqlText(accId) + "' "))
				+ ") as s on c.cateID=s.cateID  order by occuDate asc,s.createTime asc;";
            return DAHelper.getDvBySql(sql);
        }

		/// <summary>
		/// 查询某账号的相关记录（投资行为专用）
		/// </summary>
		/// <param name="accId">某账号(如果是00,查全部)</param>
		/// <param name="startDate">开始时间</param>
		/// <param name="endDate">结束时间</param>
		/// <returns>查询结果集</returns>
		public static DataView getRecByAccIDForInv(string accId, DateTime startDate, DateTime endDate)
		{
			// An empty accId limits results to accounts whose accType is 51 instead of to one
			// account. The result is ordered by OccuDate only.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select r.accId,recordId,cateId,recIn,recOut,quantity,occuDate,occuPerID,r.Remark,r.createTime  from tbRecord r left join tbAccount a  "
				+ "on r.accId=a.accId where  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# "
				+ (accId == string.Empty ? " and a.accType=51 " : (" and r.accId='" + toSqlText(accId) + "' "))
				+ ") as s on c.cateID=s.cateID  order by occuDate asc;";
			return DAHelper.getDvBySql(sql);
		}

		/// <summary>
		/// 根据更新时间查找记录
		/// </summary>
		/// <param name="lastUpdateTime">上次更新时间</param>
		/// <returns>更新结果集</returns>
		public static DataView getRecByDateForUpdateTime(DateTime lastUpdateTime)
		{
            // Returns every row whose updateTime is at or after lastUpdateTime, including rows
            // touched in that exact second.
            string sql = "select * from tbRecord where updateTime>=#"
                + lastUpdateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "#;";
            return DAHelper.getDvBySql(sql);
		}

        /// <summary>
		/// 查询某时间段的相关流水
		/// </summary>
        /// <param name="perId">流水人</param>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <param name="accId">账戶ID</param>
        /// <param name="recType">记录类型</param>
        /// <returns>查询结果集</returns>
        public static DataView getRecByDate(string perId, DateTime startDate, DateTime endDate,string recType,string accId)
		{
			// Amounts come from recInDef and recOutDef, renamed to recIn and recOut in the result.
			// perId "all", recType "all" and an empty accId each drop their filter.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select recordId,accId,cateId,quantity,recIndef as recIn,recOutDef as recOut,"
				+ "occuDate,occuPerID,r.Remark,p.perOrgName,r.createTime from tbRecord r left join tbPerOrg p  "
				+ "on r.occuPerID=p.perOrgId where  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "#"
				+ " and occuDate<=#"+endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "#" + (perId == "all" ? "" : (" and occuPerId='" + toSqlText(perId) + "'"))
				+ (recType == "all" ? "" : (" and recType=" + toSqlNumber(recType)))
				+(accId==string.Empty ? "" : (" and accId='"+toSqlText(accId)+"'"))
				+" ) as s on c.cateID=s.cateID  order by occuDate asc,s.createTime asc;";
			return DAHelper.getDvBySql(sql);
        }

		/// <summary>
		/// 查询某时间段的相关收支（去除内部转账）
		/// </summary>
		/// <param name="perId">流水人</param>
		/// <param name="startDate">开始时间</param>
		/// <param name="endDate">结束时间</param>
        /// <param name="recType">记录类型</param>
		/// <returns>查询结果集</returns>
        public static DataView getRecNoReByDate(string perId, DateTime startDate, DateTime endDate, string recType,bool isIncDebt)
		{
			// Category ids '-205' and '-206' are always excluded. Unless isIncDebt is true, '-41',
			// '-45', '-51' and '-53' are excluded as well. The outer query then keeps only
			// categories whose cateType is below 200.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select recordId,accId,cateId,quantity,recIndef as recIn,recOutDef as recOut,"
				+ "occuDate,occuPerID,r.Remark,p.perOrgName,r.createTime from tbRecord r left join tbPerOrg p  "
				+ "on r.occuPerID=p.perOrgId where  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+"# "
				+ (perId == "all" ? "" : (" and occuPerId='" + toSqlText(perId) + "'"))
                + (isIncDebt ? "":" and cateId<>'-41' and cateId<>'-45' and cateId<>'-51' and cateId<>'-53' ")
                + (recType == "all" ? "" : (" and recType=" + toSqlNumber(recType)))
				+ "  and cateId<>'-205' and cateId<>'-206' ) as s on c.cateID=s.cateID where c.cateType<200 "
				+ " order by occuDate asc,s.createTime asc;";
			return DAHelper.getDvBySql(sql);
		}

        /// <summary>
        /// 查询某帐户类型的相关收支
        /// </summary>
        /// <param name="accType">账户类型</param>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <param name="recType">记录类型</param>
        /// <returns>查询结果集</returns>
        public static DataView getRecByAccType(string accType, DateTime startDate, DateTime endDate, string recType)
        {
			// Comma joins tie record, account and category, so a record appears only when both its
			// account and its category exist. tbPerOrg is then left-joined for the person name,
			// and accType and recType both pass through toSqlNumber.
			string sql=  "select s.*, p.perOrgName from (select c.cateName,recordId,recIndef as recIn,recOutDef as recOut,quantity,occuDate,occuPerID,r.Remark,r.createTime from " +
				" tbRecord r,tbAccount a,tbCateInout  c  where a.accId=r.accId and r.cateID=c.cateId  " +
				"and a.accType="+toSqlNumber(accType) 
				+(recType=="all" ? "":(" and recType="+toSqlNumber(recType)))
				+"  and OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# )" +
				" AS s left join tbPerOrg AS p ON s.occuPerID=p.perOrgId order by occudate asc ,  s.createTime asc;";
				
          return DAHelper.getDvBySql(sql);
        }

		/// <summary>
		/// 查询某流水人的相关科目和时段的流水
		/// </summary>
        /// <param name="cateId">科目ID</param>
		/// <param name="perId">流水人</param>
		/// <param name="isLevOne">科目级别</param>
		/// <param name="startDate">开始时间</param>
		/// <param name="endDate">结束时间</param>
        /// <param name="recType">记录类型</param>
        /// <returns>查询结果集</returns>
        public static DataView getRecByCatePerDate(string cateId, string perId, bool isLevOne, DateTime startDate, DateTime endDate, string recType)
        {
			// cateId is matched against cateId1 when isLevOne is true and against cateId2
			// otherwise. perId "all" and recType "all" skip their filters.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select recordId,cateId,quantity,recIndef as recIn,recOutDef as recOut,"
				+ "occuDate,occuPerID,r.Remark,p.perOrgName,r.createTime from tbRecord r left join tbPerOrg p  "
				+ "on r.occuPerID=p.perOrgId where " + (isLevOne ? "r.cateId1" : "r.cateId2")
				+"='" + toSqlText(cateId) + "' and OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# " + (recType == "all" ? "" : (" and recType=" + toSqlNumber(recType)))
				+ (perId == "all" ? "" : " and r.occuperId='"+toSqlText(perId)+"'")
				+ ") as s on c.cateID=s.cateID order by occuDate asc,s.createTime asc;";
			return DAHelper.getDvBySql(sql);
        }

		/// <summary>
		/// 查询某账户某科目的流水记录
		/// </summary>
        /// <param name="accId">账号ID</param>
		/// <param name="cateId">科目ID</param>
		/// <param name="isLevOne">科目级别</param>
		/// <param name="startDate">开始时间</param>
		/// <param name="endDate">结束时间</param>
		/// <returns>查询结果集</returns>
		public static DataView getRecByAccCateDate(string accId, string cateId, bool isLevOne, DateTime startDate, DateTime endDate)
		{
			// The raw recIn and recOut columns are returned instead of the Def ones, and the
			// account filter always applies.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select recordId,cateId,quantity,recIn, recOut,"
				+ "occuDate,occuPerID,r.Remark,p.perOrgName,r.createTime from tbRecord r left join tbPerOrg p  "
				+ "on r.occuPerID=p.perOrgId where " + (isLevOne ? "r.cateId1" : "r.cateId2")
				+"='" + toSqlText(cateId) + "' and OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and accId='"+toSqlText(accId)+"') as s on c.cateID=s.cateID order by occuDate asc,s.createTime asc;";
			return DAHelper.getDvBySql(sql);
		}

		/// <summary>
		/// 按条件查询记录
		/// </summary>
		/// <param name="sea">查询条件信息</param>
		/// <returns>查询结果集</returns>
		public static DataView getRecSearch(RecordSearchSelect sea)
		{
			// An empty AccId means all accounts. A single account switches the returned amounts
			// and the amount filters from recInDef/recOutDef to the raw recIn/recOut.
			bool isOneAcc = sea.AccId != string.Empty;
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append("select s.*,c.cateName from tbCateInout as c inner join");
            sbSql.Append("(select accId,recordId,cateId,quantity,");
            sbSql.Append(isOneAcc ? "recIn,recOut," : "recIndef as recIn,recOutDef as recOut,");
            sbSql.Append("occuDate,accBalance,occuPerID,r.Remark,p.perOrgName,r.createTime from tbRecord r left join tbPerOrg p  ");
			sbSql.Append("on r.occuPerID=p.perOrgId where  OccuDate>=#" + sea.StartDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            sbSql.Append("# and occuDate<=#" + sea.EndDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# ");
            if (sea.PerId != "all")
            {
                sbSql.Append(" and occuPerId='" + toSqlText(sea.PerId) + "' ");
            }
			if (isOneAcc)
			{
				sbSql.Append(" and accId='" + toSqlText(sea.AccId) + "' ");
			}
			// Each bound passes when either side reaches it, and a null side never satisfies a
			// comparison. So for a row with only recOut 150, a MinMoney of 100 is decided by the
			// recOut test and the row is kept.
			if (sea.MinMoney != string.Empty)
			{
				string minMoney = toSqlNumber(sea.MinMoney);
				sbSql.Append(" and (" + (isOneAcc ? "recIn" : "recInDef") + ">=" + minMoney
					+ " or " + (isOneAcc ? "recOut" : "recOutDef") + ">=" + minMoney
					+ " )");
			}
			// MaxMoney is a separate AND clause, so when both bounds are given a row must meet
			// each one on some side.
			if (sea.MaxMoney != string.Empty)
			{
				string maxMoney = toSqlNumber(sea.MaxMoney);
				sbSql.Append(" and (" + (isOneAcc ? "recIn" : "recInDef") + "<=" + maxMoney
					+ " or " + (isOneAcc ? "recOut" : "recOutDef") + "<=" + maxMoney
					+ " )");
			}
            // A null or empty Remark skips this filter; otherwise the text may appear anywhere in
            // the remark.
            if (!string.IsNullOrEmpty(sea.Remark))
			{
				sbSql.Append(" and r.remark like '%" + toSqlText(sea.Remark) + "%' ");
			}
			// IsLevOne picks cateId1 or cateId2, as in getRecByCatePerDate.
			if (sea.CateId != string.Empty)
			{
				sbSql.Append(" and " + (sea.IsLevOne ? "r.cateId1" : "r.cateId2")
					+ "='" + toSqlText(sea.CateId) + "' ");
			}
            // RecType passes through toSqlNumber, so any value other than "all" must parse as a
            // number.
            if (sea.RecType != "all")
            {
                sbSql.Append(" and recType=" + toSqlNumber(sea.RecType) + " ");
            }
			sbSql.Append(") as s on c.cateID=s.cateID  order by occuDate asc,s.createTime asc;");
			return DAHelper.getDvBySql(sbSql.ToString());
		}

		/// <summary>
		/// 查询某流水人某时段的收入或支出（去除内部转账）
		/// </summary>
		/// <param name="perId">流水人</param>
		/// <param name="startDate">开始时间</param>
		/// <param name="endDate">结束时间</param>
		/// <param name="isIn">收入[true]/支出[false]</param>
		/// <param name="recType">记录类型</param>
		/// <param name="isIncDebt">是否包含债务</param>
		/// <returns>查询结果集</returns>
		public static DataView getRecByPerDate(string perId, DateTime startDate, DateTime endDate, bool isIn, string recType, bool isIncDebt)
		{
			// isIn true keeps only categories of cateType 1, false only cateType 0. The '-205' and
			// '-206' exclusion always applies, and the other four listed ids are dropped unless
			// isIncDebt is true.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select recordId,cateId,quantity,recIndef as recIn,recOutDef as recOut,"
				+ "occuDate,occuPerID,r.Remark,p.perOrgName,r.createTime from tbRecord r left join tbPerOrg p  "
				+ "on r.occuPerID=p.perOrgId where  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# "
				+ (perId == "all" ? "" : (" and r.occuperId='" + toSqlText(perId) + "'"))
				+ (isIncDebt ? "" : " and cateId<>'-41' and cateId<>'-45' and cateId<>'-51' and cateId<>'-53' ")
				+ (recType == "all" ? "" : (" and recType=" + toSqlNumber(recType)))
				+ " and cateId<>'-205' and cateId<>'-206' ) as s on c.cateID=s.cateID where c.cateType="
				+ (isIn ? "1" : "0")
				+ " order by occuDate asc,s.createTime asc;";
			return DAHelper.getDvBySql(sql);
		}

		/// <summary>
		/// 查询某流水人某时段的全部收入或支出
		/// </summary>
		/// <param name="perId">流水人</param>
		/// <param name="startDate">开始时间</param>
		/// <param name="endDate">结束时间</param>
		/// <param name="isIn">收入[true]/支出[false]</param>
		/// <param name="recType">记录类型</param>
		/// <returns>查询结果集</returns>
		public static DataView getRecByPerDateAll(string perId, DateTime startDate, DateTime endDate, bool isIn, string recType)
		{
			// Here the '-205' and '-206' exclusion applies only when perId is "all"; for a single
			// person those rows are kept. Income adds rows of cateId '-11', and rows of '-21' with
			// recIn present, to cateType 1. Expense adds rows of '-21' with recOut present to
			// cateType 0.
			string sql = "select s.*,c.cateName from tbCateInout as c inner join"
				+ "(select recordId,cateId,quantity,recIndef as recIn,recOutDef as recOut,"
				+ "occuDate,occuPerID,r.Remark,p.perOrgName,r.createTime from tbRecord r left join tbPerOrg p  "
				+ "on r.occuPerID=p.perOrgId where  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "# "
				+ (perId == "all" ? " and cateId<>'-205' and cateId<>'-206' " : (" and r.occuperId='" + toSqlText(perId) + "'"))
				+ (recType == "all" ? "" : (" and recType=" + toSqlNumber(recType)))
				+ ") as s on c.cateID=s.cateID where "
				+ (isIn ? "(c.cateType=1 or c.cateId='-11' or (c.cateId='-21' and recIn is not null)) "
					: "(c.cateType=0 or (c.cateId='-21' and recOut is not null))")
				+ " order by occuDate asc,s.createTime asc;";
			return DAHelper.getDvBySql(sql);
		}

		/// <summary>
		/// 根据账户日期查询账户记录
		/// </summary>
		/// <param name="accId">账户ID</param>
		/// <param name="startDate">开始日期</param>
		/// <param name="endDate">结束日期</param>
		/// <param name="isIn">出入账标识</param>
		/// <returns>查询结果集</returns>
		public static DataView getRecByAccDate(string accId, DateTime startDate, DateTime endDate, string isIn)
		{
            // isIn "all" returns both sides, "in" only rows with recIn, and any other value only
            // rows with recOut.
            string sql = "select recordId,r.cateId,quantity,recIn,recOut,"
                + "occuDate,occuPerID,r.Remark,r.createTime,c.cateName from tbCateInout as c inner join   tbRecord as r "
                + "on c.cateId=r.cateId   where  OccuDate>=#" + startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "# and occuDate<=#" + endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "# and accId='" + toSqlText(accId) + (isIn == "all" ? "' " : "' and  " + (isIn == "in" ? "recIn is not null " : "recOut is not null ")) 
                + " order by occuDate asc,r.createTime asc;";
            return DAHelper.getDvBySql(sql);
		}
		#endregion

		#region 查单条记录

		/// <summary>
		/// 获得指定记录信息
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <returns>记录信息</returns>
		public static RecordInfo getByID(string id)
		{
			// Returns null when no row has this id.
			string sql = "select * from tbRecord where recordId='" + toSqlText(id) + "';";
			DataRowView r = DAHelper.getRowBySql(sql);
			if (r == null)
			{
				return null;
			}
			// The optional columns (CateID2, the four amounts and Quantity) are added only when
			// their stored value is not null or empty. Their keys are then absent, not empty, in
			// the collection given to RecordInfo.
			NameValueCollection infoData = new NameValueCollection();
			infoData.Add("recordID", r["RecordID"].ToString());
			infoData.Add("accID", r["AccID"].ToString());
			infoData.Add("cateID1", r["CateID1"].ToString());
			if (r["CateID2"].ToString() != string.Empty)
			{
				infoData.Add("cateID2", r["CateID2"].ToString());
			}
			if (r["RecIn"].ToString() != string.Empty)
			{
				infoData.Add("in", r["RecIn"].ToString());
			}
			if (r["RecInDef"].ToString() != string.Empty)
			{
				infoData.Add("inDef", r["RecInDef"].ToString());
			}
			if (r["RecOut"].ToString() != string.Empty)
			{
				infoData.Add("out", r["RecOut"].ToString());
			}
			if (r["RecOutDef"].ToString() != string.Empty)
			{
				infoData.Add("outDef", r["RecOutDef"].ToString());
			}
			if (r["Quantity"].ToString() != string.Empty)
			{
				infoData.Add("quantity", r["Quantity"].ToString());
			}
			infoData.Add("occuDate", r["OccuDate"].ToString());
			infoData.Add("remark", r["Remark"].ToString());
			infoData.Add("occuPerId", r["OccuPerID"].ToString());
			infoData.Add("doID", r["doID"].ToString());
			infoData.Add("isMain", r["IsMain"].ToString());
			infoData.Add("doType", r["doType"].ToString());
            infoData.Add("recType", r["recType"].ToString());
			return new RecordInfo(infoData);
		}

        /// <summary>
		/// 获得相关记录组
        /// </summary>
        /// <param name="recId">记录ID</param>
        /// <returns>相关记录组数据</returns>
        public static DataView getAboutByID(string recId)
        {
			// Returns every row that shares the given record's doId, the record itself included,
			// ordered by isMain ascending. An unknown recordId gives an empty result because the
			// subquery yields no doId.
			string sql = "select * from tbRecord where doId=(select doId from tbRecord where recordId='" + toSqlText(recId) + "') order by isMain asc;";
			return DAHelper.getDvBySql(sql);
        }


        #endregion

		#region 编辑

		/// <summary>
		/// 编辑账户建立时自动生成的记录
		/// </summary>
        /// <param name="oldView">旧数据集</param>
        /// <param name="newRec1">新记录一</param>
        /// <param name="newRec2">新记录二</param>
		/// <param name="isDebt">是否是债务属性账号</param>
        /// <param name="msg">返回的消息</param>
		public static bool editCreateAccRecord(DataView oldView, RecordInfo newRec1, RecordInfo newRec2, bool isDebt, out string msg)
		{
			// oldView holds the account-creation rows: the first is always present and the second
			// is optional. newRec1 always replaces the first.
			List<string> sqlstr = new List<string>();
			DataRowView r1 = oldView[0];

			// For each pair, the account statements come before the record statements.
			// getRecEditSql reads balances while building, before any of these run.
			sqlstr.AddRange(getAccEditSql(r1, newRec1));
			sqlstr.AddRange(getRecEditSql(r1,newRec1));
		    
			// When both an old second row and a new one exist, the second is edited in place like
			// the first.
			if (oldView.Count==2 & newRec2!=null)
			{
				DataRowView r2 = oldView[1];
				sqlstr.AddRange(getAccEditSql(r2, newRec2));
				sqlstr.AddRange(getRecEditSql(r2,newRec2));
			}
            else if (oldView.Count == 1 & newRec2 != null)//原来第二个为初始余额,现在不为0
			{
                // A debt account books the new second record as an inflow and any other account as
                // an outflow. The transfer helpers are used, so the account balance and later rows
                // follow.
                sqlstr.AddRange(isDebt ? getTransferInAccSql(newRec2) : getTransferOutAccSql(newRec2));
			}
            else if (oldView.Count == 2 && newRec2 == null)//原来第二个不为0，现在为0
            {
                // The old second row is removed: its amount is backed out of the account, the row
                // is deleted, and later rows are shifted back. When neither old nor new has a
                // second record, nothing more is added.
                DataRowView r2 = oldView[1];
                if (isDebt)
                {
                    // For debt accounts the second row was an inflow, so its recIn leaves the
                    // Balance; otherwise its recOut is returned to it.
                    sqlstr.Add("update tbAccount set balance=balance-" + Convert.ToString(r2["recIn"], CultureInfo.InvariantCulture)
                    + ",updateTime=now() where accId='" + r2["accId"].ToString() + "';");
                }
                else
                {
                    sqlstr.Add("update tbAccount set balance=balance+" + Convert.ToString(r2["recOut"], CultureInfo.InvariantCulture)
                    + ",updateTime=now() where accId='" + r2["accId"].ToString() + "';");
                }
                sqlstr.Add("delete from tbRecord where recordId='" + r2["recordId"].ToString() + "'");
                sqlstr.Add(getUpdateRecBalanceSQLForDel(r2["recIn"].ToString() != string.Empty, r2["Quantity"].ToString() == string.Empty,
                    Convert.ToString(r2["RecIn"], CultureInfo.InvariantCulture), Convert.ToString(r2["recOut"], CultureInfo.InvariantCulture), r2["Quantity"].ToString(), r2["occuDate"].ToString(), r2["createTime"].ToString(), r2["accId"].ToString()));
            }
			return DAHelper.cusSqlListWithTran(sqlstr, out msg) == 1;
		}

		/// <summary>
		/// 编辑记录
		/// </summary>
		/// <param name="oldView">原数据</param>
		/// <param name="newRec1">转账入账记录</param>
		/// <param name="newRec2">转账出账记录</param>
		/// <param name="msg">操作信息</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool editRecord(DataView oldView, RecordInfo newRec1, RecordInfo newRec2, out string msg)
		{
			// oldView[0] pairs with newRec1. Any second row pairs with newRec2, which must then be
			// non-null, and rows past the second are left untouched.
			List<string> sqlstr = new List<string>() ;
            DataRowView r1 = oldView[0];
			sqlstr.AddRange(getAccEditSql(r1, newRec1));
			sqlstr.AddRange(getRecEditSql(r1, newRec1));

			if (oldView.Count > 1)
			{
				DataRowView r2= oldView[1];
				sqlstr.AddRange(getAccEditSql(r2, newRec2));
				sqlstr.AddRange(getRecEditSql(r2, newRec2));
			}
			return DAHelper.cusSqlListWithTran(sqlstr, out msg) == 1;
		}
		#endregion

		#region 编辑

		/// <summary>
		/// 编辑当前记录的余额流水
		/// </summary>
		/// <param name="r">旧记录</param>
		/// <param name="newRec">新记录</param>
		/// <returns>SQL语句列表</returns>
		private static List<string> getRecEditSql(DataRowView r, RecordInfo newRec)
		{
			List<string> sqlstr = new List<string>() ;
            // Step one backs the old amount out of rows after the old position on the old account.
            sqlstr.Add(getUpdateRecBalanceSQLForDel(r["recIn"].ToString() != string.Empty, r["Quantity"].ToString() == string.Empty,
                Convert.ToString(r["RecIn"], CultureInfo.InvariantCulture), Convert.ToString(r["recOut"], CultureInfo.InvariantCulture), r["Quantity"].ToString(), r["occuDate"].ToString(), r["createTime"].ToString(), r["accId"].ToString()));
            
            bool isOut = newRec.RecIn == null;
			bool isNoHasQuan = newRec.Quantity == null;
			// Prior balance for the new position on the new account, excluding this record and
			// using its original createTime to order it among rows of the same OccuDate.
			var recBalanceInfo = getAccBalanceForRecord(r["recordId"].ToString(), newRec.AccID, newRec.OccuDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture), r["createTime"].ToString());
            // The old amount is taken off in the edit's transaction, after this read: a record read
            // from between the old place and the new one still holds it, so it is taken off here.
            DateTime oldDate = (DateTime)r["occuDate"], cTime = (DateTime)r["createTime"];
            // The correction runs only when the account is unchanged, and the first qualifying row
            // is enough. Example: an inflow of 50 moves from day 1 to day 10, past a day-5 row
            // whose balance of 150 includes it. The read prior balance drops to 100, and adding
            // the 50 back gives 150 for the edited row. Moving a record earlier gives an empty
            // date range and no correction.
            if (r["accId"].ToString() == newRec.AccID)
                foreach (DataRowView p in getRecByAccAndDate(newRec.AccID, new DateTime[] { oldDate, newRec.OccuDate }))
                    if (p["recordId"].ToString() != r["recordId"].ToString() && ((DateTime)p["occuDate"] > oldDate || (DateTime)p["createTime"] > cTime)
                        && ((DateTime)p["occuDate"] < newRec.OccuDate || (DateTime)p["createTime"] <= cTime))
                    {
                        // An old inflow is subtracted and an old outflow added back. Quantity is
                        // reversed with sign +1 for an inflow and -1 for an outflow, and a null
                        // Quantity changes nothing.
                        recBalanceInfo[0] -= r["recIn"] is DBNull ? -(decimal)r["recOut"] : (decimal)r["recIn"];
                        recBalanceInfo[1] -= r["Quantity"] is DBNull ? 0 : (r["recIn"] is DBNull ? -1 : 1) * (int)r["Quantity"];
                        break;
                    }
            // Example: a corrected prior balance of 100 with a new RecOut of 40 gives 60 for the
            // edited row.
            decimal recBalance = isOut ? recBalanceInfo[0] - (decimal)newRec.RecOut
                  : recBalanceInfo[0] + (decimal)newRec.RecIn;

			// The row is rewritten in place with the new amounts, categories, date and computed
			// running values. RecordID and createTime are not touched.
			sqlstr.Add("update tbRecord set accId='" + newRec.AccID
				+ "',cateId='" + (String.IsNullOrEmpty(newRec.CateID2) ? newRec.CateID1 : newRec.CateID2)
				+ "',cateId1='" + newRec.CateID1
				+ "',cateId2='" + newRec.CateID2
				+ "',recIn=" + (newRec.RecIn == null ? "null" : newRec.RecIn.Value.ToString(CultureInfo.InvariantCulture))
				+ ",recOut=" + (newRec.RecOut == null ? "null" : newRec.RecOut.Value.ToString(CultureInfo.InvariantCulture))
				+ ",recInDef=" + (newRec.RecInDef == null ? "null" : newRec.RecInDef.Value.ToString(CultureInfo.InvariantCulture))
				+ ",recOutDef=" + (newRec.RecOutDef == null ? "null" : newRec.RecOutDef.Value.ToString(CultureInfo.InvariantCulture))
				+ ",recType=" + ((int)newRec.RecType).ToString("D")
				+ ",Quantity=" + (newRec.Quantity == null ? "null" : newRec.Quantity.ToString())
				+ ",OccuDate='" + newRec.OccuDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
				+ "',OccuPerID='" + newRec.OccuPerID + "',remark='" + toSqlText(newRec.Remark)
				+ "',updateTime=now(),accBalance=" + recBalance.ToString(CultureInfo.InvariantCulture)
				+ ",accQuantity=" + (isNoHasQuan ? "null" : (isOut ? ((int)recBalanceInfo[1] - newRec.Quantity.Value).ToString(CultureInfo.InvariantCulture) : ((int)recBalanceInfo[1] + newRec.Quantity.Value).ToString(CultureInfo.InvariantCulture)))
				+ " where recordId='" + r["RecordID"].ToString()+"';");
			// Last, rows after the new position on the new account are shifted by the new amount.
			// The original createTime breaks ties on the same OccuDate, and the edited row itself
			// is not matched because its createTime is not greater than cTime.
			sqlstr.Add("update tbRecord set accBalance=accBalance"
                + (isOut ? "-" + newRec.RecOut.Value.ToString(CultureInfo.InvariantCulture) : "+" + newRec.RecIn.Value.ToString(CultureInfo.InvariantCulture))
                + (isNoHasQuan ? "" : (",accQuantity=accQuantity" + (isOut ? "-" : "+") + newRec.Quantity.ToString()))
                + " where accId='" + newRec.AccID + "' and (occuDate>#" + newRec.OccuDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "# or (occuDate=#" + newRec.OccuDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "# and createTime>#" + cTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "#));");
			return sqlstr;
		}

		/// <summary>
		/// 获得账户设置
		/// </summary>
		/// <param name="r">旧记录</param>
		/// <param name="newRec">新记录</param>
		/// <returns>SQL语句列表</returns>
		private static List<string> getAccEditSql(DataRowView r, RecordInfo newRec)
		{
			// The old row's direction (recIn present or not) decides which amount of newRec is
			// read, so newRec must carry an amount on that same side or its Value access throws.
			string oldAccId = r["AccID"].ToString();
			string inBalance = Convert.ToString(r["RecIn"], CultureInfo.InvariantCulture);
			List<string> rslt = new List<string>();
            string quan = r["Quantity"].ToString();

            if (oldAccId == newRec.AccID)
            {
                // Example: an old inflow of 100 edited to 80 on the same account gives dif -20, so
                // the Balance falls by 20. For an outflow, dif is subtracted from the Balance
                // instead.
                decimal dif = inBalance != string.Empty ? newRec.RecIn.Value - decimal.Parse(inBalance, CultureInfo.InvariantCulture)
                    : newRec.RecOut.Value - decimal.Parse(r["RecOut"].ToString());
                // The Total term is the quantity difference, with the same sign handling as the
                // Balance term. It is written only when the old row had a quantity.
                if (inBalance != string.Empty)
                {
                    rslt.Add("update tbAccount set balance=balance+" + dif.ToString(CultureInfo.InvariantCulture)
                        + "," + (quan == string.Empty ? ""
                        : "total=total+" + Convert.ToString(newRec.Quantity - int.Parse(quan), CultureInfo.InvariantCulture) + ",")
                        + "updateTime=now() where accId='" + oldAccId + "';");
                }
                else
                {
                    rslt.Add("update tbAccount set balance=balance-" + dif.ToString(CultureInfo.InvariantCulture)
                        + "," + (quan == string.Empty ? ""
                        : "total=total-" + Convert.ToString(newRec.Quantity - int.Parse(quan), CultureInfo.InvariantCulture) + ",")
                        + "updateTime=now() where accId='" + oldAccId + "';");
                }
            }
			else if (inBalance != string.Empty)
			{
				rslt.Add("update tbAccount set balance=balance-" + inBalance
					+ "," + (quan == string.Empty ? "" : ("total=total-" + quan + ","))
					+ "updateTime=now() where accId='" + oldAccId + "';");
				rslt.Add("update tbAccount set balance=balance+" + Convert.ToString(newRec.RecIn, CultureInfo.InvariantCulture)
					+ "," + (quan == string.Empty ? "" : ("total=total+" + newRec.Quantity.GetValueOrDefault().ToString() + ","))
					+ "updateTime=now() where accId='" + newRec.AccID + "';");
			}
			else
			{
				// Old outflow: the old account gets its recOut and quantity back, and the new
				// account pays newRec.RecOut and Quantity.
				rslt.Add("update tbAccount set balance=balance+" + Convert.ToString(r["RecOut"], CultureInfo.InvariantCulture)
					+ "," + (quan == string.Empty ? "" : ("total=total+" + quan + ","))
					+ "updateTime=now() where accId='" + oldAccId + "';");
				rslt.Add("update tbAccount set balance=balance-" + Convert.ToString(newRec.RecOut, CultureInfo.InvariantCulture)
					+ "," + (quan == string.Empty ? "" : ("total=total-" + newRec.Quantity.GetValueOrDefault().ToString() + ","))
					+ "updateTime=now() where accId='" + newRec.AccID + "';");
			}
			return rslt;
		}
		#endregion 

		#region 删除

		/// <summary>
		/// 删除记录
		/// </summary>
		/// <param name="v">删除对象</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool delRecord(DataView v,out string msg)
		{
			// Every row in v is reversed in one batch, each through getDelOneRecSql.
			List<string> sqlstr = new List<string>() ;
			foreach (DataRowView r in v)
			{
				sqlstr.AddRange(getDelOneRecSql(r));
			}
			return DAHelper.cusSqlListWithTran(sqlstr,out msg) == 1;
		 }

		/// <summary>
		/// 获得一种账户并操作类型的删除记录的SQL语句列表
		/// </summary>
		/// <param name="r">要删除记录</param>
		/// <returns>相关的删除记录SQL语句操作列表</returns>
		private static IList<string> getDelOneRecSql(DataRowView r)
		{
			// A null row yields null instead of a list.
			if (r == null)
			{
				return null;
			}
			List<string> sqlstr = new List<string>() ;
			string recIn=Convert.ToString(r["recIn"], CultureInfo.InvariantCulture);
			string accId = r["accId"].ToString();
			string quan = r["quantity"].ToString();
			bool isNoHasQuan=quan==string.Empty;
			bool isIn=recIn!=string.Empty;
			// The quantity reversal follows the direction: an inflow of quantity 10 gives
			// "total=total+(-10),", an outflow "total=total+(10),".
			string totalUpdateStr = isNoHasQuan ? "" : ("total=total+(" + (isIn ? "-" : "") + quan + "),");

			if (isIn)
			{
				sqlstr.Add("update tbAccount set Balance=Balance-" + recIn + ","
					+ totalUpdateStr + "updateTime=now() where accId='" + accId + "';");
			}
			else
			{
				sqlstr.Add("update tbAccount set Balance=Balance+" + Convert.ToString(r["recOut"], CultureInfo.InvariantCulture) + ","
					+ totalUpdateStr + "updateTime=now() where accId='" + accId + "';");
			}
			// The account is corrected first, then the row is deleted, then later rows are shifted
			// back by the removed amount.
			sqlstr.Add("delete from tbRecord where recordId='" + r["recordId"].ToString() + "';");
            sqlstr.Add(getUpdateRecBalanceSQLForDel(isIn, isNoHasQuan,
                recIn, Convert.ToString(r["recOut"], CultureInfo.InvariantCulture), quan, r["occuDate"].ToString(), r["createTime"].ToString(), r["accId"].ToString()));

			return sqlstr;
		}
		#endregion

		#region 辅助方法

        private static string getUpdateRecBalanceSQLForDel(bool isIn, bool noHasQuan, string recIn, string recOut,
            string quantity, string occuDate, string createTime, string accId)
        {
            // occuDate and createTime arrive as strings from DataRow value ToString, so
            // DateTime.Parse reads them back in the same current culture before they are rewritten
            // in invariant form.
            string date = DateTime.Parse(occuDate).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Undoes a removed amount on rows after the given position. For an inflow it subtracts
            // recIn and the quantity; for an outflow it adds recOut and the quantity back. Rows on
            // the same OccuDate count as later only if created after createTime. Example: removing
            // an outflow of 30 lifts a later accBalance of 70 back to 100.
            return "update tbRecord set accBalance=accBalance"
                + (isIn ? "-" + recIn : "+" + recOut)
                + (noHasQuan ? "" : (",accQuantity=accQuantity" + (isIn ? "-" : "+") + quantity))
                + " where accId='" + accId
                + "' and (occuDate>#" + date + "# or (occuDate=#" + date
                + "#  and createTime>#" + DateTime.Parse(createTime).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "#));";
        }

        /// <summary>
        /// 转义SQL文本中的单引号
        /// </summary>
        /// <param name="s">原文本</param>
        /// <returns>转义后的文本</returns>
        private static string toSqlText(string s)
        {
            // Doubles single quotes so text stays inside its SQL literal, and null passes through
            // as null. Example: it's becomes it''s.
            return s == null ? null : s.Replace("'", "''");
        }

        /// <summary>
        /// 将数值文本转换为SQL数值文本
        /// </summary>
        /// <param name="s">原文本</param>
        /// <returns>数值文本</returns>
        private static string toSqlNumber(string s)
        {
            // Parses with the Float style and invariant culture, then prints the decimal back, so
            // only a number reaches the SQL. For example, "1e3" becomes 1000, and non-numeric text
            // throws FormatException.
            return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
		#endregion

		#region 常用词

		/// <summary>
		/// 增加常用词
		/// </summary>
		/// <param name="w">常用词</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool commWordAdd(string w)
		{
			// The new word gets an id from DAHelper.getID, and success means exactly one row was
			// affected.
			string sql = "insert into tbCommWord(wordId,commWord) values('"
				+ DAHelper.getID() + "','" + toSqlText(w) + "');";
			return DAHelper.execNonQuery(sql) == 1;
		}

		/// <summary>
		/// 删除指定常用词
		/// </summary>
		/// <param name="id">常用词ID</param>
		/// <returns>操作成功[true]/操作失败[false]</returns>
		public static bool commWordDel(string id)
		{
			// Deleting an unknown id affects no rows and returns false.
			string sql = "delete from tbCommWord where wordId='" + toSqlText(id) + "';";
			return DAHelper.execNonQuery(sql) == 1;
		}

		/// <summary>
		/// 获得所有常用词
		/// </summary>
		/// <returns>查询结果集</returns>
		public static DataView getCommWord()
		{
			// Words come back in createTime order.
			string sql = "select * from tbCommWord order by createTime;";
			return DAHelper.getDvBySql(sql);
		}
		#endregion
	}
}
