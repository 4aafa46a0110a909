/*
 * Data access for a Jet (Access) finance database, built from SQL strings passed to DAHelper.
 * Currencies, responsible persons or organizations, and income/expense categories each have
 * methods to add, edit, sort, look up, merge and delete. These methods check that a name is unique
 * and that a row is unused before they write. The system methods insert or edit rows from arrays
 * that already hold SQL literals. When a record changes, they batch matching account updates with
 * it, so tbAccount balance and total stay in step with tbRecord. Each schema upgrade step first
 * tests for a marker column so it runs only once, and maintenance methods compact the file, clear
 * data and test for columns.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Selvetix.Finance.DataAccess
{
    /// <summary>
    /// Holds no state: every member is static and reaches the database only through DAHelper, so
    /// calls are independent unless one reads rows another wrote.
    /// </summary>
    public sealed class AdminDAL
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string sqlEsc(string s)
        {
            // Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. it's
            // becomes it''s; null passes through, and concatenating null into the SQL string
            // yields an empty literal ''.
            return s==null?null:s.Replace("'","''");
        }

        #region 币种类型的 CRUD 操作
        /// <summary>
        /// 添加币种类型
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ab"></param>
        /// <param name="rate"></param>
        /// <returns>1成功-1失败-2已存在名称-3已存在ab</returns>
        public static int moneyTypeAdd(string name,string ab,decimal rate)
        {
            // The name is checked before ab, so when both clash the caller gets -2; otherwise the
            // result is the insert's affected-row count, 1 on success.
            if(isHaveMoneyName(name))
                return -2;
            if(isHaveMoneyAb
                (ab))
                return -3;
            // The new row goes to the end of the sort order as max(sortNo)+1. The as int? cast
            // turns anything that is not a boxed int, such as the empty result of max on an empty
            // table, into 0, so the first currency gets sortNo 1; persons and categories use the
            // same pattern below.
            int sortNo=DAHelper.execScalar("select max(sortNo) from tbMoneyType;") as int? ?? 0;
            sortNo++;
            // Rate is written with InvariantCulture so a value like 6.8 keeps a point as the
            // decimal separator even under cultures that use a comma.
            string sql="insert into tbMoneyType (MoneyName,Rate,sortNO,ab) values ('"+sqlEsc(name)+"',"+rate.ToString(CultureInfo.InvariantCulture)+","+sortNo.ToString()+",'"+sqlEsc(ab)+"');";
            return DAHelper.execNonQuery(sql);
        }
        /// <summary>
        /// 修改币种类型
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="name"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        public static int monetTypeEdit(string oldName,string name,string oldAb,string ab,decimal rate)
        {
            // Uniqueness is checked only when the value actually changed; otherwise the row would
            // match itself and every unchanged edit would return -2.
            if(oldName!=name)//名称进行了修改
            {
                if(isHaveMoneyName(name))
                    return -2;
            }
            if(oldAb!=ab)//ab进行了修改
            {
                if(isHaveMoneyAb(ab))
                    return -3;

            }
            // The row is located by the old name because the name itself may be what changes; the
            // affected-row count is returned, 0 when oldName no longer exists.
            string sql="update tbMoneyType set MoneyName='"+sqlEsc(name)+"',ab='"+sqlEsc(ab)+"',rate="+rate.ToString(CultureInfo.InvariantCulture)+",updateTime=Now() where MoneyName='"+sqlEsc(oldName)+"';";
            return DAHelper.execNonQuery(sql);
        }
        /// <summary>
        /// 修改币种值(货币2:6.8为修改货币2的值为6.8)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        public static bool moneyRateEdit(string name,decimal rate)
        {
            // Only rate and updateTime change; true only when exactly one row has this name.
            string sql="update tbMoneyType set rate="+rate.ToString(CultureInfo.InvariantCulture)+",updateTime=Now() where MoneyName='"+sqlEsc(name)+"';";
            return DAHelper.execNonQuery(sql)==1;
        }
        /// <summary>
        /// 修改币种排序
        /// </summary>
        /// <param name="m1"></param>
        /// <param name="sortNo1"></param>
        /// <param name="m2"></param>
        /// <param name="sortNo2"></param>
        /// <returns></returns>
        public static bool moneySortSet(string m1,string sortNo1,string m2,string sortNo2)
        {
            // Swaps the positions of two currencies. The caller supplies both new sortNo values as
            // text, inserted unquoted, so they must be numeric; both updates go to
            // cusSqlListWithTran in one list and success means a return of exactly 1.
            List<string> sqlL = new List<string>();
            sqlL.Add("update tbMoneyType set SortNO=" + sortNo1 + ",updateTime=Now() where MoneyName='" + sqlEsc(m1) + "';");
            sqlL.Add("update tbMoneyType set SortNO=" + sortNo2 + ",updateTime=Now() where MoneyName='" + sqlEsc(m2) + "';");
            string str;
            return DAHelper.cusSqlListWithTran(sqlL, out str) == 1;
        }
        /// <summary>
        /// 获取币种
        /// </summary>
        /// <returns></returns>
        public static DataView monetTypeGetAll()
        {
            // Rows come back in ascending sortNO, the order the add and sort methods maintain.
            string strSql="select * from tbMoneyType order by sortNO asc;";
            return DAHelper.getDvBySql(strSql);
        }
        /// <summary>
        /// 按名称取币种
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static MoneyTypeInfo moneyTypeGetByName(string name)
        {
            string strSql="select * from tbMoneyType  where MoneyName='"+sqlEsc(name)+"';";
            // getRowBySql gives null when no row matches, and that null is returned to the caller
            // unchanged.
            DataRowView dr=DAHelper.getRowBySql(strSql);
            if(dr==null) return null;

            // Each value is converted from its text form: isDef must read as True or False for
            // bool.Parse, and updateTime must be present and parseable or DateTime.Parse throws.
            return new MoneyTypeInfo(
                dr["MoneyName"].ToString() ,
                dr["ab"].ToString(),
                decimal.Parse(dr["Rate"].ToString()),
                bool.Parse(dr["isDef"].ToString()),
                DateTime.Parse(dr["updateTime"].ToString())
                );
        }
        /// <summary>
        /// 查询是否已存在币种名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool isHaveMoneyName(string name)
        {
            string sql="select * from tbMoneyType where MoneyName='"+sqlEsc(name)+"';";
            // A non-null first cell means at least one row already has this name; add and edit use
            // this to refuse duplicates.
            return DAHelper.execScalar(sql)!=null;
        }
        /// <summary>
        /// 查询是否已存在币种ab
        /// </summary>
        /// <param name="ab"></param>
        /// <returns></returns>
        public static bool isHaveMoneyAb(string ab)
        {
            string sql="select * from tbMoneyType where ab='"+sqlEsc(ab)+"';";
            return DAHelper.execScalar(sql)!=null;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int moneyTypeDelByName(string name)
        {
            // Deletion is refused with -2 while any account still uses the currency; otherwise the
            // delete's affected-row count is returned.
            if(isUseredMoneyType(name))
                return -2;
            string sql="delete from tbMoneyType where MoneyName='"+sqlEsc(name)+"';";
            return DAHelper.execNonQuery(sql);
        }
        /// <summary>
        /// 货币类型是否已使用
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool isUseredMoneyType(string name)
        {
            // Only tbAccount is consulted: one account naming the currency is enough to count it
            // as used.
            string sql="select * from tbAccount where MoneyName='"+sqlEsc(name)+"';";
            if(DAHelper.execScalar(sql)!=null)
                return true;
            return false;
        }
        #endregion
        #region 责任人组织的CRUD操作
         
        /// <summary>
        /// 合并责任人组织
        /// </summary>
        /// <param name="fromId"></param>
        /// <param name="toId"></param>
        /// <returns></returns>
        public static bool perOrgUnite(string fromId,string toId)
        {
            // Every reference to fromId in records, plans and both account columns is redirected
            // to toId before fromId is deleted, so no row is left pointing at a removed entry. All
            // five statements go to cusSqlListWithTran together and only a return of 1 is success.
            // fromId and toId must differ, or the final delete removes the target.
            List<string> sqlList=new List<string>();
            sqlList.Add("update tbRecord set [OccuPerID]='"+sqlEsc(toId)+"' where [OccuPerID]='"+sqlEsc(fromId)+"';");
            sqlList.Add("update tbPlan set [OccuPerID]='"+sqlEsc(toId)+"' where [OccuPerID]='"+sqlEsc(fromId)+"';");
            sqlList.Add("update tbAccount set [OwnerID]='"+sqlEsc(toId)+"' where [OwnerID]='"+sqlEsc(fromId)+"';");
            sqlList.Add("update tbAccount set [OrganID]='"+sqlEsc(toId)+"' where [OrganID]='"+sqlEsc(fromId)+"';");
            sqlList.Add("delete from tbPerOrg where [PerOrgID]='"+sqlEsc(fromId)+"';");
            string str;
            return DAHelper.cusSqlListWithTran(sqlList,out str)==1;
        }


        //责任人组织关系的CRUD操作
        /// <summary>
        /// 添加责任人
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string perOrgAdd(PerOrgInfo p)
        {
            // Returns the new ID as text on success, "-2" when the name already exists and "-1"
            // when the insert did not affect exactly one row, so callers compare strings rather
            // than parse a number.
            if(isHavePerOrgByName(p.PerOrgName))
                return "-2";
            int sortNo=DAHelper.execScalar("select max(sortNo) from tbPerOrg;") as int? ?? 0;
            sortNo++;
            // The ID always comes from DAHelper.getID, so any ID carried in p is ignored.
            string newPerId=DAHelper.getID();
            // PerOrgType is inserted as a bare number; a null remark becomes an empty literal
            // through sqlEsc.
            string sql="insert into tbPerOrg (PerOrgID,PerOrgName,PerOrgType,remark,sortNO) values ('"+newPerId+"','"+sqlEsc(p.PerOrgName)+"',"+p.PerOrgType.ToString()+",'"+sqlEsc(p.Remark)+"',"+sortNo.ToString()+");";
            if(DAHelper.execNonQuery(sql)!=1)
                return "-1";
            return newPerId;
        }
        /// <summary>
        /// 修改责任人
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static int perOrgEdit(PerOrgInfo p)
        {
            // The two-argument check ignores the row with p.ID, so saving an entry under its own
            // name is allowed; only name and remark are updated, and PerOrgType keeps its stored
            // value.
            if(isHavePerOrgByName(p.ID,p.PerOrgName))
                return -2;
            string sql="update tbPerOrg set PerOrgName='"+sqlEsc(p.PerOrgName)+
                "',remark='"+sqlEsc(p.Remark)+"',updateTime=Now() where PerOrgID='"+sqlEsc(p.ID)+"';";
            return DAHelper.execNonQuery(sql);
        }
        /// <summary>
        /// 修改名称
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool perNameEdit(string oldName,string name,string newPerId)
        {

            // The count decides between renaming an existing row and creating a new one. A rename
            // also replaces the row's ID with newPerId, and rows elsewhere that still hold the old
            // ID are not touched here.
            if(int.Parse(DAHelper.execScalar("select count(*) from tbPerOrg where perOrgName='"+sqlEsc(oldName)+"'").ToString())>0)
            {
                string sql="update tbPerOrg set perOrgId='"+sqlEsc(newPerId)+"',PerOrgName='"+sqlEsc(name)+
                    "',updateTime=now() where PerOrgName='"+sqlEsc(oldName)+"';";
                return DAHelper.execNonQuery(sql)==1;
            }
            else
            {
                // When oldName is not found, a new row with type 0 and a fixed remark is added,
                // with an ID from perOrgAdd rather than newPerId. Any result other than "-1"
                // counts as success, so a name that already exists ("-2") also returns true.
                return perOrgAdd(new PerOrgInfo("",name,0,"自动添加登录用户"))!="-1";
            }
            
        }
        /// <summary>
        /// 修改责任人排序
        /// </summary>
        /// <param name="id1"></param>
        /// <param name="sortNo1"></param>
        /// <param name="id2"></param>
        /// <param name="sortNo2"></param>
        /// <returns></returns>
        public static bool perOrgSortSet(string id1,string sortNo1,string id2,string sortNo2)
        {
            // The same two-row sort swap as moneySortSet, keyed by PerOrgID.
            List<string> sqlL = new List<string>();
            sqlL.Add("update tbPerOrg set SortNO=" + sortNo1 + ",updateTime=Now() where PerOrgID='" + sqlEsc(id1) + "';");
            sqlL.Add("update tbPerOrg set SortNO=" + sortNo2 + ",updateTime=Now() where PerOrgID='" + sqlEsc(id2) + "';");
            string str;
            return DAHelper.cusSqlListWithTran(sqlL, out str) == 1;
        }
        /// <summary>
        /// 取所有
        /// </summary>
        /// <returns></returns>
        public static DataView perOrgGetAll()
        {
            string strSql="select * from tbPerOrg order by sortNO asc;";
            return DAHelper.getDvBySql(strSql);
        }
        /// <summary>
        /// 按ID取
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static PerOrgInfo perOrgGetByID(string ID)
        {
            string strSql = "select * from tbPerOrg  where PerOrgID='" + sqlEsc(ID) + "';";
            DataRowView dr=DAHelper.getRowBySql(strSql);
            if(dr==null) return null;
            
            // The ID is taken from the argument rather than the row; PerOrgType must fit a byte
            // (0–255) or byte.Parse throws.
            return new PerOrgInfo(
                ID,
                dr["PerOrgName"].ToString(),
                byte.Parse(dr["PerOrgType"].ToString()),
                dr["remark"].ToString() 
                );
        }
        /// <summary>
        /// 按名称取
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static PerOrgInfo perOrgGetByName(string name)
        {
            string strSql="select * from tbPerOrg  where PerOrgName='"+sqlEsc(name)+"';";
            DataRowView dr=DAHelper.getRowBySql(strSql);
            if(dr==null) return null;
            
            // Mirrors perOrgGetByID, but reads the ID from the row and reuses the given name.
            return new PerOrgInfo(
                dr["perOrgId"].ToString(),
                name,
                byte.Parse(dr["PerOrgType"].ToString()),
                dr["remark"].ToString() 
                );
        }


        /// <summary>
        /// 查询是否已存在责任人名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool isHavePerOrgByName(string name)
        {
            string sql="select * from tbPerOrg where PerOrgName='"+sqlEsc(name)+"';";
            return DAHelper.execScalar(sql)!=null;
        }
        /// <summary>
        /// 查询是否已存在责任人名称
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool isHavePerOrgByName(string ID,string name)
        {
            // Skips the row with the given ID, so an edit is rejected only when another entry
            // already holds the name.
            string sql="select * from tbPerOrg where PerOrgID<>'"+sqlEsc(ID)+"' and PerOrgName='"+sqlEsc(name)+"';";
            return DAHelper.execScalar(sql)!=null;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static int perOrgDelByID(string ID)
        {
            // Returns -2 while the entry is referenced anywhere isUseredPerOrg looks, else the
            // delete's affected-row count.
            if(isUseredPerOrg(ID)) 
                return -2;
            string sql="delete from tbPerOrg where PerOrgID='"+sqlEsc(ID)+"';";
            return DAHelper.execNonQuery(sql);
        }
        /// <summary>
        /// 责任人是否已使用
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static bool isUseredPerOrg(string ID)
        {
            // An entry counts as used if any account has it as owner or organization, or any
            // record or plan has it as OccuPerID; the checks stop at the first hit.
            string sql="select * from tbAccount where OwnerID='"+sqlEsc(ID)+"' or OrganID='"+sqlEsc(ID)+"';";
            if(DAHelper.execScalar(sql)!=null)
            {
                return true;
            }

            sql="select occuperID from tbRecord where OccuPerID='"+sqlEsc(ID)+"';";
            if(DAHelper.execScalar(sql)!=null)
            {
                return true;
            }
            sql="select OccuPerID from tbPlan where OccuPerID='"+sqlEsc(ID)+"';";
            if(DAHelper.execScalar(sql)!=null)
            {
                return true;
            }
    

            return false;
        }

        #endregion
        #region  收支分类的CRUD操作
        /// <summary>
        /// 分类合并
        /// </summary>
        /// <param name="fromId"></param>
        /// <param name="toId"></param>
        /// <returns></returns>
        public static bool cateUnite(string fromId,string toId)
        {
            // toId must name an existing category, because its ParentID decides how the moved
            // records are filed. For a top-level target (ParentID "0"), records get cateId1 = toId
            // and an empty cateId2. For a child target, they get cateId1 = its parent and cateId2
            // = toId; e.g. merging into child C under parent P gives cateId1 P and cateId2 C.
            CateInfo toCate = cateGetByID(toId);
            List<string> sqlList=new List<string>();
            sqlList.Add("update tbPlan set cateId='"+sqlEsc(toId)+"' where cateId='"+sqlEsc(fromId)+"';");
            // Budgets of the merged category are deleted, not moved to the target.
            sqlList.Add("delete from tbBudget  where bCateId='"+sqlEsc(fromId)+"';");

            sqlList.Add("update tbRecord set cateId='" + sqlEsc(toId) + "',cateId1='" + (toCate.ParentID == "0" ? sqlEsc(toId) : toCate.ParentID) +
                "',cateId2='" + (toCate.ParentID == "0" ? "" : sqlEsc(toId)) + "' where cateId='" + sqlEsc(fromId) + "';");
            // Only a top-level target takes over fromId's child categories and the records that
            // list fromId as their level-one category; for a child target these two updates are
            // skipped.
            if (toCate.ParentID == "0")
            {
                sqlList.Add("update tbCateInOut set parentId='" + sqlEsc(toId) + "' where parentId='" + sqlEsc(fromId) + "';");
                sqlList.Add("update tbRecord set cateId1='" + sqlEsc(toId) + "' where cateId1='" + sqlEsc(fromId) + "';");
            }
            // The source category row is deleted last, after every reference has been redirected;
            // the whole list runs through cusSqlListWithTran and only a return of 1 is success.
            sqlList.Add("delete from tbCateInOut  where cateId='"+sqlEsc(fromId)+"';");
            string str;
            return DAHelper.cusSqlListWithTran(sqlList, out str) == 1;
        }

        /// <summary>
        /// 修改收支分类排序
        /// </summary>
        /// <param name="id1"></param>
        /// <param name="sortNo1"></param>
        /// <param name="id2"></param>
        /// <param name="sortNo2"></param>
        /// <returns></returns>
        public static bool cateSortSet(string id1, string sortNo1, string id2, string sortNo2)
        {
            // The same sort swap as for currencies, on tbCateInout keyed by cateId.
            List<string> sqlL = new List<string>();
            sqlL.Add("update tbCateInout set SortNO=" + sortNo1 + ",updateTime=Now() where cateId='" + sqlEsc(id1) + "';");
            sqlL.Add("update tbCateInout set SortNO=" + sortNo2 + ",updateTime=Now() where cateId='" + sqlEsc(id2) + "';");
            string str;
            return DAHelper.cusSqlListWithTran(sqlL, out str) == 1;
        }

        /// <summary>
        /// 添加收支分类
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static string cateInOutAdd(CateInfo c)
        {
            // Returns the new ID, "-2" for a duplicate name or "-1" when the insert failed. Names
            // are unique across all categories, not per parent or per type.
            if(isHaveCateByName(c.Name)) 
                return "-2";
            int sortNo=DAHelper.execScalar("select max(sortNo) from tbCateInOut;") as int? ?? 0;
            sortNo++;
            string newId=DAHelper.getID();
            string sql="insert into tbCateInOut (cateId,cateName,parentId,cateType,cateLevel,remark,sortNO) values ('"
                +newId+"','" +sqlEsc(c.Name)+"','"+sqlEsc(c.ParentID)+"',"+c.CateType.ToString()+","+c.Level.ToString()
                +",'"+sqlEsc(c.Remark)+"',"+sortNo.ToString(CultureInfo.InvariantCulture)+");";
           
            if(DAHelper.execNonQuery(sql)!=1)
                return "-1";
            return newId;
        }
        /// <summary>
        /// 修改 收支分类
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static int cateInOutEdit(CateInfo c)
        {
            if(isHaveCateByName(c.CateID,c.Name)) 
                return -2;
           
            // cateType is not in the update, so a category keeps its stored type; name, remark,
            // parent and level can all change.
            string sql="update tbCateInout set cateName='"+sqlEsc(c.Name)+"',remark='"+sqlEsc(c.Remark)+
                "',parentID='"+sqlEsc(c.ParentID)+"',cateLevel="+c.Level.ToString()+",updateTime=Now() where cateID='"+sqlEsc(c.CateID)+"';";
            return DAHelper.execNonQuery(sql);
        }

        /// <summary>
        /// 取出所有
        /// </summary>
        /// <returns></returns>
        public static DataView cateGetAll()
        {
            // Rows are grouped by cateType and ordered by sortNO within each group.
            string strSql="select * from tbCateInOut order by cateType, sortNO asc;";
            return DAHelper.getDvBySql(strSql);
        }
        /// <summary>
        /// Same rows as cateGetAll, leaving out those whose isHide flag is set.
        /// </summary>
        public static  DataView cateGetNoHide()
        {
            string strSql = "select * from tbCateInOut where isHide=false order by cateType, sortNO asc;";
            return DAHelper.getDvBySql(strSql);
        }

        /// <summary>
        /// 按ID取收支分类
        /// </summary>
        /// <param name="cateID"></param>
        /// <returns></returns>
        public static CateInfo cateGetByID(string cateID)
        {
            // The self left join adds the parent's name. A top-level row whose parentId matches no
            // category still comes back, and its parentName reads as an empty string because
            // DBNull converts to "".
            string sql="select a.*,b.cateName as parentName from tbCateInOut a left join tbCateInOut b  on a.parentId=b.cateId where a.cateID='"+sqlEsc(cateID)+"';";
            DataRowView dr=DAHelper.getRowBySql(sql);
            if(dr==null) 
                return null;

            return new CateInfo(
                        dr["cateId"].ToString() ,
                        dr["cateName"].ToString(),
                        byte.Parse(dr["cateType"].ToString()),
                        dr["parentId"].ToString() ,
                        dr["remark"].ToString(),
                        byte.Parse(dr["cateLevel"].ToString()),
                        dr["parentName"].ToString() 
                        );
        }
        /// <summary>
        /// 查询是否已存在分类名称
        /// </summary>
        /// <param name="cateName"></param>
        /// <returns></returns>
        public static bool isHaveCateByName(string cateName)
        {
            // Only the first cell of the result is looked at; any match means the name is taken.
            string sql="select cateID from tbCateInOut where cateName='"+sqlEsc(cateName)+"';";
            return DAHelper.execScalar(sql)!=null;
        }
        /// <summary>
        /// 查询是否已存在分类名称
        /// </summary>
        /// <param name="cateID"></param>
        /// <param name="cateName"></param>
        /// <returns></returns>
        public static bool isHaveCateByName(string cateID,string cateName)
        {
            // Like the one-argument check, but skips the category being edited.
            string sql="select cateID from tbCateInOut where cateId<>'"+sqlEsc(cateID)+"' and cateName='"+sqlEsc(cateName)+"';";
            return DAHelper.execScalar(sql)!=null;
        }
        /// <summary>
        /// 删除分类
        /// </summary>
        /// <param name="cateID"></param>
        /// <returns></returns>
        public static int cateDelByID(string cateID)
        {
            // A category in use is refused with -2. Otherwise the category and its budgets are
            // deleted in one list, and the helper's raw result is returned rather than turned into
            // a bool.
            if(isUseredCate(cateID))
                return -2;
            List<string> sqlList=new List<string>();
            sqlList.Add("delete from tbCateInOut where cateID='"+sqlEsc(cateID)+"';");
            sqlList.Add("delete from tbBudget where bCateId='"+sqlEsc(cateID)+"'");
            string str;
            return DAHelper.cusSqlListWithTran(sqlList,out str);
            
        }
    
        /// <summary>
        /// 分类是否已使用，无上下级也可使用，只算记录表和计划表
        /// </summary>
        /// <param name="cateID"></param>
        /// <returns></returns>
        public static bool isUseredCate(string cateID)
        {
            // Use is judged by records' level columns cateID1 and cateID2 and by plans' cateID, so
            // child categories alone do not block deletion.
            string sql="select * from tbRecord where cateID1='"+sqlEsc(cateID)+"' or cateID2='"+sqlEsc(cateID)+"';";
            if(DAHelper.execScalar(sql)!=null)
            {
                return true;
            }
            sql="select cateID from tbPlan where cateID='"+sqlEsc(cateID)+"';";
            if(DAHelper.execScalar(sql)!=null)
            {
                return true;
            }
        
            return false;
        }

        #endregion
        #region 操作日志
        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static int logAdd(string msg,string userName)
        {
            // Each log row gets a fresh ID from DAHelper.getID; doTime, which logGet filters and
            // sorts on, is not supplied here.
            string sql="insert into tbLog (logID,content,userName) values ('"+DAHelper.getID()
                +"','"+sqlEsc(msg)+"','"+sqlEsc(userName)+"');";
            return DAHelper.execNonQuery(sql);
        }
        /// <summary>
        /// 取日志
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static DataView  logGet(DateTime startDate,DateTime endDate)
        {
            // Jet date literals are wrapped in # and formatted with InvariantCulture, so the / and
            // : separators do not depend on the current culture. Both bounds are inclusive and the
            // newest entries come first.
            string sql="select * from tbLog where doTime>=#"+startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)+"# and doTime<=#"+endDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)+"# order by doTime desc;";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        public static bool  logDelByDate(DateTime startDate)
        {
            // Removes entries strictly older than startDate; the affected count is discarded and
            // the method returns true whatever happened.
            string sql="delete from tbLog where doTime<#"+startDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)+"#;";
            DAHelper.execNonQuery(sql);
            return true;
        }
        #endregion
        #region 删除操作
        /// <summary>
        /// 添加删除日志
        /// </summary>
        /// <param name="delTable"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static int delLogAdd(string delTable,string ID)
        {
            // Stores which table and which ID were deleted, under a new ID; delTime is not
            // supplied here.
            string sql="insert into tbDelLog (DLogID,tableFrom,delID) values ('"+DAHelper.getID()+"','"
                +sqlEsc(delTable)+"','"+sqlEsc(ID)+"');";
            return DAHelper.execNonQuery(sql);
        }
        /// <summary>
        /// 取删除日志
        /// </summary>
        /// <param name="beginDate"></param>
        /// <returns></returns>
        public static DataView delLogGetByDate(DateTime beginDate)
        {
            // Returns deletions at or after beginDate, with no upper bound and no ordering.
            string sql="select * from tbDelLog where delTime>=#"+beginDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)+"#;";
            return DAHelper.getDvBySql(sql);
        }
        #endregion


        #region for System
        /// <summary>
        /// 增加币种-系统
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ab"></param>
        /// <param name="rate"></param>
        /// <param name="updateTime"></param>
        /// <returns></returns>
        public static bool moneyInAdd(string name,string rate,string ab,string updateTime)
        {
            // The system methods below receive values that are already SQL literals, quotes
            // included, and paste them in unchanged; only sortNo is computed here, as max+1 as in
            // moneyTypeAdd.
            int sortNo=DAHelper.execScalar("select max(sortNo) from tbMoneyType;") as int? ?? 0;
            sortNo++;
            // Values go in as given, e.g. name as 'X' with its quotes and rate as 6.8; unlike
            // moneyTypeAdd, there is no duplicate check.
            string sql="insert into tbMoneyType (MoneyName,Rate,sortNO,ab,updateTime) values ("
                +name+","+rate+","+sortNo.ToString()+","+ab+","+updateTime+");";
            return DAHelper.execNonQuery(sql)==1;
        }
        /// <summary>
        /// 添加分类-系统
        /// </summary>
        /// <param name="c"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public static bool cateInAdd(string[] c,string parentId)
        {
            int sortNo=DAHelper.execScalar("select max(sortNo) from tbCateInOut;") as int? ?? 0;
            sortNo++;
          
            // c[2] is replaced by the resolved parentId, and c[0], c[1] and c[3] to c[7] are used
            // by position, so the array needs at least eight elements.
            string sql="insert into tbCateInOut (cateId,cateName,parentId,cateType,cateLevel,remark,sortNO,createTime,updateTime) values ("
                +c[0]+","+c[1]+","+parentId+","+c[3]+","+c[4]+","+c[5]
                +","+ sortNo.ToString(CultureInfo.InvariantCulture)+","+c[6]+","+c[7]
                +");";
            return DAHelper.execNonQuery(sql)==1;
        }

        /// <summary>
        /// 责任人组织添加 -系统
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool perOrgInAdd(string[] c)
        {
            int sortNo=DAHelper.execScalar("select max(sortNo) from tbPerOrg;") as int? ?? 0;
            sortNo++;
            // c[0] to c[5] map in order to ID, name, type, remark, createTime and updateTime, with
            // the computed sortNo placed between remark and createTime.
            string sql="insert into tbPerOrg (PerOrgID,PerOrgName,PerOrgType,remark,sortNO,createTime,updateTime) values ("
                +c[0]+","+c[1]+","+c[2]+ "," +c[3]+ "," +sortNo.ToString() 
                + "," +c[4]+","+c[5]  +");";
            return DAHelper.execNonQuery(sql)==1;

        }

        /// <summary>
        /// 计划信息添加-系统
        /// </summary>
        /// <param name="c"></param>
        /// <param name="cateId"></param>
        /// <param name="occuPerId"></param>
        /// <param name="accMainId"></param>
        /// <param name="accOutId"></param>
        /// <returns></returns>
        public static bool planInAdd(string[] c, string cateId, string occuPerId, string accMainId, string accOutId)
        {
            // The array needs at least 21 literals. Positions 11 to 14 are not used because the
            // caller passes the resolved category, person and account IDs separately.
            string sql = "insert into tbPlan (PlanID,PlanName,PlanType,Freq,BeginDate,EndDate,doDate,doSum,doTimes,AutoDo,PlanMoney,CateID,OccuPerID,AccMainID,AccOutID,planFlag,remark,createTime,updateTime,pRecType,lastBuildTime) values ("
                + c[0] + "," + c[1] + "," + c[2] + "," + c[3] + "," + c[4] + "," + c[5] + "," + c[6]
                + "," + c[7] + "," + c[8] + "," + c[9] + "," + c[10] + "," + cateId + "," + occuPerId
                + "," + accMainId + "," + accOutId + "," + c[15] + "," +  c[16] + "," + c[17] + "," + c[18]
                + "," +c[19]+ "," +c[20]+");";
            return DAHelper.execNonQuery(sql) == 1;
            
        }

        /// <summary>
        /// 措施计划编辑-系统
        /// </summary>
        /// <param name="c"></param>
        /// <param name="cateId"></param>
        /// <param name="occuPerId"></param>
        /// <param name="accMainId"></param>
        /// <param name="accOutId"></param>
        /// <returns></returns>
        public static bool planInEdit(string[] c, string cateId, string occuPerId, string accMainId, string accOutId)
        {
            // The row is keyed by c[0]; PlanType (c[2]) and createTime (c[17]) are left unchanged.
            string sql = "update tbPlan set PlanName=" + c[1] + ",Freq=" + c[3] + ",BeginDate=" + c[4]
                + ",EndDate=" + c[5] + ",doDate=" + c[6] + ",doSum=" + c[7] + ",doTimes=" + c[8]
                + ",AutoDo=" + c[9] + ",PlanMoney=" + c[10] + ",CateID=" + cateId + ",OccuPerID=" + occuPerId
                + ",AccMainID=" + accMainId + ",AccOutID=" + accOutId + ",planFlag=" + c[15] + ",remark="+c[16]+ ",updateTime=" + c[18]+",pRecType="+c[19]
                + ",lastBuildTime="+c[20]+" where planId=" + c[0] + ";";
            return DAHelper.execNonQuery(sql) == 1;
        }

        /// <summary>
        /// 账户添加-系统
        /// </summary>
        /// <param name="a"></param>
        /// <param name="ownerId"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public static bool accountInAdd(string[] a, string ownerId, string orgId)
        {
            // sortNo comes from AccountDAL.getAddAccSortNo, and a[4] and a[5] are replaced by
            // ownerId and orgId.
            string sortNo = AccountDAL.getAddAccSortNo();
            // Balance always starts at 0; Total starts at 0 for fund and credit accounts and null
            // for others. emType.ToString("D") gives the enum's number as text, so a[2] must hold
            // the type as an unquoted number for the comparison to match.
            string sql = "insert into tbAccount (AccID,AccName,AccType,AccNO,OwnerID,OrganID,MoneyName,"
                + "BeginDate,Remark,Total,Balance,sortNO,accFlag,createTime,updateTime) values ("
                + a[0] + "," + a[1] + "," + a[2] + "," + a[3] + "," + ownerId + "," + orgId + "," + a[6] + "," + a[7]
                + "," + a[8] + "," + (a[2] == AccountDAL.emType.fund.ToString("D") || a[2] == AccountDAL.emType.credit.ToString("D") ? "0" : "null") + ",0," +sortNo + ","+a[9]+ "," + a[10]+ "," + a[11]+");";
            return DAHelper.execNonQuery(sql) == 1;
        }

        /// <summary>
        /// Returns the raw updateTime value as execScalar delivers it, including when no record has
        /// that ID.
        /// </summary>
        public static object getRecUpdateTime(string recId)
        {
            string strSql = "select updateTime from tbRecord where recordId='" + sqlEsc(recId) + "';";
            return DAHelper.execScalar(strSql);
        }

        /// <summary>
        /// 收支记录添加--系统
        /// </summary>
        /// <param name="c"></param>
        /// <param name="accId"></param>
        /// <param name="cateId"></param>
        /// <param name="cateId1"></param>
        /// <param name="cateId2"></param>
        /// <param name="occuPerId"></param>
        /// <returns></returns>
        public static bool RecInAdd(string[] c, string accId, string cateId, string cateId1, string cateId2, string occuPerId)
        {
            #region 新增记录账户修改
            // c holds SQL literals by position: 5 recIn, 6 recInDef, 7 recOut, 8 recOutDef, 9
            // quantity, 10 occuDate, 12 doId, 13 doType, 14 isMain, 15 remark, 16 createTime, 17
            // updateTime, 18 recType. Positions 1 to 4 and 11 are replaced by the resolved IDs,
            // and empty amount or quantity strings are written as null.
            List<string> sqlList = new List<string>();
            sqlList.Add("insert into tbRecord (RecordID,AccID,CateID,CateID1,CateID2,RecIn,RecInDef,RecOut,RecOutDef,"
                + "Quantity,OccuDate,OccuPerID,doId,doType,isMain,Remark,createTime,updateTime,recType) values ("
                + c[0] + "," + accId + "," + cateId + "," + cateId1 + "," + cateId2
                + "," + (c[5] == string.Empty ? "null" : c[5]) + "," + (c[6] == string.Empty ? "null" : c[6])
                + "," + (c[7] == string.Empty ? "null" : c[7]) + "," + (c[8] == string.Empty ? "null" : c[8])
                + "," + (c[9] == string.Empty ? "null" : c[9])
                + "," + c[10] + "," + occuPerId + "," + c[12] + "," + c[13]
                + "," + c[14] + "," + c[15] + "," + c[16] + "," + c[17] + "," + c[18] + ");");

            // A record is income when c[5] is non-empty and an expense otherwise. Income adds c[5]
            // to balance and c[9] to total; an expense subtracts c[7] and c[9]. For example, an
            // expense of 30 with quantity 2 runs balance=balance-30 and total=total-2, and the
            // account's updateTime is set from c[17].
            if (c[5] != string.Empty)
            {
                sqlList.Add("update tbAccount set balance=balance+" + c[5] + ","
                    + (c[9] == string.Empty ? "" : "total=total+" + c[9] + ",")
                    + "updateTime=" + c[17] + " where accId=" + accId + ";");
            }
            else
            {
                sqlList.Add("update tbAccount set balance=balance-" + c[7] + ","
                    + (c[9] == string.Empty ? "" : "total=total-" + c[9] + ",")
                    + "updateTime=" + c[17] + " where accId=" + accId + ";");
            }
            #endregion

            // The record insert and its account update go to cusSqlListWithTran in one list, and
            // true means a return of 1.
            string str;
            return DAHelper.cusSqlListWithTran(sqlList, out str) == 1;
        }

        /// <summary>
        /// 收支记录编辑-系统
        /// </summary>
        /// <param name="c"></param>
        /// <param name="accId"></param>
        /// <param name="cateId"></param>
        /// <param name="cateId1"></param>
        /// <param name="cateId2"></param>
        /// <param name="occuPerId"></param>
        /// <returns></returns>
        public static bool RecInEdit(string[] c, string accId, string cateId, string cateId1, string cateId2, string occuPerId)
        {
            // c[0] is a quoted literal, so its first and last characters are stripped to get the
            // plain ID (e.g. 'R1' becomes R1) before the stored record is loaded; a missing record
            // gives false.
            string oldId = c[0].Substring(1, c[0].Length - 2);
            RecordInfo oldRec = RecordDAL.getByID(oldId);
            if (oldRec == null)
                return false;
            //编辑收支
        List<string> sqlList=new List<string>();
        // The record row is rewritten with the new values, then getAccEditSqlByIn adds statements
        // that remove the old record's effect on account balances and apply the new one;
        // everything runs through one cusSqlListWithTran call.
        sqlList.Add("update tbRecord set accId="+accId+",cateId="+cateId+",cateId1="+cateId1
            +",cateId2="+cateId2+",recIn="+(c[5]==string.Empty?"null":c[5])
            +",recOut="+(c[7]==string.Empty?"null" : c[7])
            +",recInDef="+(c[6]==string.Empty?"null" : c[6])
            +",recOutDef="+(c[8]==string.Empty?"null" : c[8])
            +",Quantity="+(c[9]==string.Empty?"null":c[9])
            +",OccuDate="+c[10]+",OccuPerID="+occuPerId+",remark="+c[15]+",updateTime="+c[17]+",recType="+c[18]+" where recordId=" +c[0]+";");
        sqlList.AddRange(getAccEditSqlByIn(oldRec,c,accId));
        string str;
        return DAHelper.cusSqlListWithTran(sqlList,out str)==1;
    }

    /// <summary>
    /// Builds account corrections for an edited record. The income-or-expense side is taken from
    /// the old record, and the new amount is read from the same side (newRec[5] for income,
    /// newRec[7] for expense), so the edit is expected to keep its side. Quantity totals are
    /// adjusted only when the old record had a quantity.
    /// </summary>
    private static List<string> getAccEditSqlByIn(RecordInfo oldRec,string[] newRec,string accId)
    {
        string oldAccId=oldRec.AccID;
        string recIn=oldRec.RecIn==null?"":oldRec.RecIn.Value.ToString(CultureInfo.InvariantCulture);
        List<string> sqlList=new List<string>();
        string oldQ=oldRec.Quantity==null?"":oldRec.Quantity.ToString();
        // accId arrives quoted, so its surrounding quotes are removed before comparing it with the
        // stored plain AccID.
        if(oldAccId==accId.Remove(accId.Length-1).Remove(0,1))
        {
            // On the same account only the difference is applied. For income, old recIn 100 and
            // new 150 give dif 50 and balance=balance+50. For an expense, old recOut 60 and new 80
            // give dif 20 and balance=balance-20.
            decimal dif=recIn!=string.Empty?decimal.Parse(newRec[5],CultureInfo.InvariantCulture)-decimal.Parse(recIn,CultureInfo.InvariantCulture):decimal.Parse(newRec[7],CultureInfo.InvariantCulture)-oldRec.RecOut.Value;
            if(recIn!=string.Empty)
            {
                // The quantity change is new minus old, e.g. old 3 and new 5 add 2 to total;
                // newRec[9] must then be a whole number or int.Parse throws.
                sqlList.Add("update tbAccount set balance=balance+"+dif.ToString(CultureInfo.InvariantCulture)+","
                    +(oldQ==string.Empty?"":"total=total+"+((int.Parse(newRec[9])-int.Parse(oldQ)).ToString(CultureInfo.InvariantCulture))+",")+"updateTime=now() where accId='"+oldAccId+"';");
                        

            }
            else
            {
                sqlList.Add("update tbAccount set balance=balance-"+dif.ToString(CultureInfo.InvariantCulture)+","
                    +(oldQ==string.Empty?"":"total=total-"+((int.Parse(newRec[9])-int.Parse(oldQ)).ToString(CultureInfo.InvariantCulture))+",")+"updateTime=now() where accId='"+oldAccId+"';");
			
            }
                    
        }
        else
        {
            // Moving to another account first reverses the old record on the old account, then
            // applies the new values to the new one.
            if(recIn!=string.Empty)
            {
                // Income is taken back from the old account: balance minus the old recIn and total
                // minus the old quantity.
                sqlList.Add("update tbAccount set balance=balance-"+recIn+","
                    +(oldQ==string.Empty?"":"total=total-"+oldQ+",")
                    +"updateTime=now() where accId='"+oldAccId+"';");
                // The new account gains newRec[5]; an empty new quantity adds 0 to total.
                sqlList.Add("update tbAccount set balance=balance+"+newRec[5]+","
                    +(oldQ==string.Empty?"":"total=total+"+(newRec[9]==string.Empty?"0":newRec[9])+",")
                    +"updateTime=now() where accId="+accId+";");
                        

            }
            else
            {
                // An old expense is returned to the old account by adding recOut back, and the new
                // expense newRec[7] is subtracted from the new account.
                sqlList.Add("update tbAccount set balance=balance+"+Convert.ToString(oldRec.RecOut,CultureInfo.InvariantCulture)+","
                    +(oldQ==string.Empty?"":"total=total+"+oldQ+",")+"updateTime=now() where accId='"+oldAccId+"';");
                sqlList.Add("update tbAccount set balance=balance-"+newRec[7]+","
                    +(oldQ==string.Empty?"":"total=total-"+(newRec[9]==string.Empty?"0":newRec[9])+",")+"updateTime=now() where accId="+accId+";");
			
            }
        }
        return sqlList;
    }

    /// <summary>
    /// 收支记录删除--系统
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public static bool RecInDel(string[] c)
    {
        List<string> sqlList =new List<string>();
        // c[2] holds the record ID as a quoted literal and is stripped as in RecInEdit; when no
        // such record exists, the method returns false without writing.
        RecordInfo oldRec=RecordDAL.getByID(c[2].Substring(1,c[2].Length-2));
        if(oldRec==null)
            return false;
        // Quantity is undone by sign: an income with quantity 5 gives total=total+(-5), and an
        // expense with quantity 5 gives total=total+(5); with no quantity, total is untouched.
        string strTotal=oldRec.Quantity==null?"":"total=total+("+(oldRec.RecIn!=null?"-":"")+oldRec.Quantity.Value.ToString()+"),";

        // Income is taken back from the balance and an expense is added back; the record row is
        // deleted in the same batch.
        if(oldRec.RecIn!=null)
        {
            sqlList.Add("update tbAccount set Balance=Balance-"+
                oldRec.RecIn.Value.ToString(CultureInfo.InvariantCulture)+","
                +strTotal+ "updateTime=now() where accId='"+oldRec.AccID+"';");
        }
        else
        {
            sqlList.Add("update tbAccount set Balance=Balance+"+
                oldRec.RecOut.Value.ToString(CultureInfo.InvariantCulture)
                +","+strTotal+ "updateTime=now() where accId='"+oldRec.AccID+"';");
            
        }
     
        //记录操作
        sqlList.Add("delete from tbRecord where recordId='"+oldRec.RecordID+"';");
        string str;
        return DAHelper.cusSqlListWithTran(sqlList,out str)==1;
    }

    /// <summary>
    /// 增加两观念分类 系统分类（债权借出，债务借入）
    /// </summary>
    /// <returns></returns>
    public static bool addCateInOut1_3()
    {
        // Runs once: when category '-29' already exists, the method reports success without
        // inserting, so repeated calls change nothing.
        if(DAHelper.getDvBySql("select cateId from tbCateInOut where cateId='-29';").Count>0)
            return true;
        List<string> list=new List<string>();
        // Both fixed rows are added in one list with isHide and isSys set to 1, and each row's
        // sortNO equals its ID.
        list.Add("insert into tbCateInOut (cateId,cateName,parentId,cateType,cateLevel,remark,sortNO,isHide,isSys) values ('-29','债权账户借出','0',200,0,'系统分类',-29,1,1);");
        list.Add("insert into tbCateInOut (cateId,cateName,parentId,cateType,cateLevel,remark,sortNO,isHide,isSys) values ('-30','债务账户借入','0',200,0,'系统分类',-30,1,1);");
        string err;
        return DAHelper.cusSqlListWithTran(list,out err)==1;
    }

    /// <summary>
    /// 设置收支表相关资料
    /// </summary>
    /// <returns></returns>
    public static bool setRecTab1_3()
    {
        // The presence of accBalance marks this step as done, so later calls return at once.
        if(checkIsExitField("tbRecord","accBalance"))
            return true;
        List<string> sqlList=new List<string>();
     
                
        // Adds per-record running balance and quantity columns, which ReSetRecTabBalanceAll then
        // fills for every account.
        sqlList.Add("alter table [tbRecord] add column [accBalance] Money;");
        sqlList.Add("alter table [tbRecord] add column [accQuantity] integer;");

        string err;
        bool result=DAHelper.cusSqlListWithTran(sqlList,out err)==1;
        if(!result) 
            return false;
        // If filling fails, the new columns are dropped again, so the marker column is gone and
        // the next call retries the whole step; the result of the drop is not checked.
        if(!ReSetRecTabBalanceAll())
        {
			sqlList.Clear();
			sqlList.Add("alter table [tbRecord] drop column [accBalance];");
			sqlList.Add("alter table [tbRecord] drop column [accQuantity];");
			DAHelper.cusSqlListWithTran(sqlList,out err);
            return false;
        }
        return true;

    }
    /// <summary>
    /// 重置收支表金额
    /// </summary>
    /// <returns></returns>
    public static bool ReSetRecTabBalanceAll()
    {
        // Walks every account and stops at the first one whose records cannot be updated; only
        // credit accounts have their running quantity tracked. The view is disposed on both paths.
        DataView dv=AccountDAL.getAll();
        foreach(DataRowView dr in dv)
        {
            if(!ReSetRecTabBalanceForAcc(dr["accId"].ToString(),dr["accType"].ToString()==AccountDAL.emType.credit.ToString("D")))
            {
                dv.Dispose();
                return false;
            }
        }
        dv.Dispose();
        return true;
    }
    
    /// <summary>
    /// 重置收支表金额
    /// </summary>
    /// <param name="accId"></param>
    /// <returns></returns>
    public static bool ReSetRecTabBalanceForAcc(string accId,bool isInv)
    {
        // Records are read in date order, then creation order, so each row's accBalance is the
        // account balance after that row. A null recIn means an expense, which subtracts recOut;
        // e.g. +100, an expense of 30, then +50 store 100, 70 and 120.
        string  strSql="select recordId,recIn,recOut,Quantity from tbRecord where accId='"+sqlEsc(accId)+"' order by occuDate asc,createTime asc";
        System.Data.OleDb.OleDbDataReader odr=DAHelper.getDatareader(strSql);
        decimal sumBalance=0;
        int sumQuantity=0;
        try
        {
            while(odr.Read())
            {
                if(odr.IsDBNull(1))
                {
                    sumBalance-=odr.GetDecimal(2);
                    // When isInv is set, quantities take the same sign as the amount and
                    // accumulate into accQuantity; null quantities are skipped.
                    if(isInv&&!odr.IsDBNull(3))
                        sumQuantity-=odr.GetInt32(3);
                }
                else
                {
                    sumBalance+=odr.GetDecimal(1);
                    if(isInv&&!odr.IsDBNull(3))
                        sumQuantity+=odr.GetInt32(3);
                }
                // The running sum is written with InvariantCulture, and accQuantity is written
                // only for isInv accounts.
                string execSql="update tbRecord set accBalance="+sumBalance.ToString(CultureInfo.InvariantCulture)
                    +(isInv?",accQuantity="+sumQuantity.ToString(CultureInfo.InvariantCulture):"")+" where recordId='"+sqlEsc(odr.GetString(0))+"';";
                // Returns false as soon as one update does not affect exactly one row; the finally
                // block closes the reader on every path.
                if(DAHelper.execNonQuery(execSql)!=1)
                {
                    return false;
                }
            }
        }
        finally
        {
            odr.Close();
        }
        return true;
    }
    

    /// <summary>
    /// 发布版之后，修改的数据库与数据字段
    /// </summary>
    /// <returns></returns>
    public static bool setDBAfterRe1_5()
    {
        // recType acts as the marker for this step; once it exists, the method returns true
        // without work.
        if(checkIsExitField("tbRecord","recType"))
            return true;
        List<string> sqlList=new List<string>();
        sqlList.Add("alter table [tbRecord] add column [recType] byte ;");
        sqlList.Add("alter table [tbPlan] add column [pRecType] byte;");
        // Every existing record and plan first gets type 0, then rows in the four listed
        // categories are set to 21. The order matters because the second update overrides the
        // first.
        sqlList.Add("update [tbRecord] set [recType]=0;");
        sqlList.Add("update [tbRecord] set [recType]=21 where [cateId]='-35' or [cateId]='-36' or [cateId]='-71' or [cateId]='-75';");
        sqlList.Add("update [tbPlan] set [pRecType]=0;");
        sqlList.Add("update [tbPlan] set [pRecType]=21  where [cateId]='-35' or [cateId]='-36' or [cateId]='-71' or [cateId]='-75';");
        // Level-0 rows with cateType 200 are raised to level 1.
        sqlList.Add("update [TBCateInOut] set [cateLevel]=1 where [catelevel]=0 and [cateType]=200;");
        string err;
        return DAHelper.cusSqlListWithTran(sqlList,out err)==1;
    }

    /// <summary>
    /// 设置数据库切换
    /// </summary>
    /// <param name="lastBuildTime"></param>
    /// <returns></returns>
    public static bool setDBAfterRe1_7(DateTime lastBuildTime)
    {
        // lastBuildTime marks this step; when it is present, the method returns at once.
        if(checkIsExitField("tbPlan","lastBuildTime"))
            return true;
        List<string> sqlList=new List<string>();
        sqlList.Add("alter table [tbPlan] add column [lastBuildTime] datetime ;");
        // All existing plans get the given time as lastBuildTime, formatted invariantly inside
        // quotes.
        sqlList.Add("update [tbPlan] set [lastBuildTime]='"+lastBuildTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)+"';");
			
	
      
        // The new tbNote table is keyed by noteDate, so each date-time value holds at most one
        // note.
        sqlList.Add("create table tbNote(noteDate datetime primary key,body memo,awoke bit,noteText varchar(255));");
        string err;
        return DAHelper.cusSqlListWithTran(sqlList,out err)==1;
    }

    #endregion

    /// <summary>
    /// 压缩Access数据库
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="tempPath"></param>
    /// <param name="mdbFile"></param>
    public static void CompactAccessDB(string connectionString,string tempPath,string mdbFile)
    {
    
            //压缩Access数据库
        object[] objList={connectionString,"Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+tempPath+"\\tempdb.mdb;Jet OLEDB:Engine Type=5"};
        // Compaction goes through late-bound COM: JRO.JetEngine is created from its ProgID, and
        // CompactDatabase is invoked with the source connection string and a target tempdb.mdb in
        // tempPath.
        object objJRO=Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
        objJRO.GetType().InvokeMember("CompactDatabase",System.Reflection.BindingFlags.InvokeMethod,null,objJRO,objList);
        // The original file is deleted only after CompactDatabase has returned, so an exception
        // there leaves mdbFile in place; the compacted copy then takes mdbFile's path.
        System.IO.File.Delete(mdbFile);
        //剪切压缩后的数据库
        System.IO.File.Move(tempPath+"\\tempdb.mdb",mdbFile);
        // Releases the COM object once the file swap is done.
        System.Runtime.InteropServices.Marshal.ReleaseComObject(objJRO);
        objJRO=null;
    }


    /// <summary>
    /// 清理数据库
    /// </summary>
    /// <returns></returns>
    public static bool ClearDB()
    {
        // Removes logs, plans, records and accounts but keeps currencies, persons, categories and
        // budgets. tbRecord rows, which carry AccID, are deleted before tbAccount, and all deletes
        // run through one cusSqlListWithTran call.
        List<string> sqlList=new List<string>();    
        sqlList.Add("delete from tbLog");
        sqlList.Add("delete from tbDelLog");
        sqlList.Add("delete from tbPlanItem");
        sqlList.Add("delete from tbPlan");
        sqlList.Add("delete from tbRecord");
        sqlList.Add("delete from tbAccount");
        sqlList.Add("delete from tbNote");
        string err;
        return DAHelper.cusSqlListWithTran(sqlList,out err)==1;
    }

    /// <summary>
    /// 查询字段是否存在在表中
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="fieldName"></param>
    /// <returns></returns>
    public static bool checkIsExitField(string tableName,string fieldName)
    {
        // where 1=2 matches no row, so the query returns only the column schema; tableName is
        // inserted as given.
        string strSql="select * from "+tableName+" where 1=2";
        DataTable dt=DAHelper.getDataTableBySql(strSql);
                     
        // Column names are compared case-insensitively through ToLower, and the table is disposed
        // on both return paths.
        foreach(DataColumn dc in dt.Columns)
            if(dc.Caption.ToLower()==fieldName.ToLower())
            {
                dt.Dispose();
                return true;
            }
        dt.Dispose();
        return false;
    }
}
}
