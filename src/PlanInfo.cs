/*
 * Carries one plan between the database and callers: the constants hold table and column names for
 * budgets and plans, and the fields mirror one tbPlan row. The only constructor takes a
 * NameValueCollection, as PlanDAL.getByID builds from a row, and parses each value into its typed
 * field, filling defaults for most missing keys. Most properties are read-only; PlanID, Name,
 * Remark and the three account and person IDs can be reassigned before the instance is written
 * back through PlanDAL.add or editPlan.
 */
using System;
using System.Collections.Specialized;

namespace Selvetix.Finance.DataAccess
{
    /// <summary>
    /// 实体类：计划
    /// </summary>
    public class PlanInfo
    {
        /// <summary>
        /// 表名-预算表
        /// </summary>
        public const string BUDGET_TABLE = "tbBudget";
        /// <summary>
        /// 列名-BCateID
        /// </summary>
        public const string BUDGET_CATE_FIELD = "BCateID";
        /// <summary>
        /// 数据表
        /// </summary>
        public const string ACCOUNT_TABLE = "tbPlan";
        /// <summary>
        /// 列名-PlanID
        /// </summary>
        public const string ID_FIELD = "PlanID";
        /// <summary>
        /// 列名-PlanName
        /// </summary>
        public const string NAME_FIELD = "PlanName";
        /// <summary>
        /// 列名-PlanType
        /// </summary>
        public const string TYPE_FIELD = "PlanType";
        /// <summary>
        /// 列名--Freq
        /// </summary>
        public const string FREQ_FIELD = "Freq";
        /// <summary>
        /// 列名-BeginDate
        /// </summary>
        public const string BEGIN_DATE_FIELD = "BeginDate";
        /// <summary>
        /// 列名-EndDate
        /// </summary>
        public const string END_DATE_FIELD = "EndDate";
        /// <summary>
        /// 列名-doDate
        /// </summary>
        public const string DO_DATE_FIELD = "doDate";
        /// <summary>
        /// 列名-DoTimes
        /// </summary>
        public const string DO_TIMES_FIELD = "DoTimes";
        /// <summary>
        /// 列名-doSum
        /// </summary>
        public const string DO_SUM_FIELD = "doSum";
        /// <summary>
        /// 列名-AutoDo
        /// </summary>
        public const string AUTO_DO_FIELD = "AutoDo";
        /// <summary>
        /// 列名-PlanMoney
        /// </summary>
        public const string MONEY_FIELD = "PlanMoney";
        /// <summary>
        /// 列名-CateID
        /// </summary>
        public const string CATE_ID_FIELD = "CateID";
        /// <summary>
        /// 列名-OccuPerID
        /// </summary>
        public const string OCCU_PER_FIELD = "OccuPerID";
        /// <summary>
        /// 列名-AccMainID
        /// </summary>
        public const string ACC_MAIN_FIELD = "AccMainID";
        /// <summary>
        /// 列名-AccOutId
        /// </summary>
        public const string ACC_OUT_FIELD = "AccOutId";
        /// <summary>
        /// 列名-Remark
        /// </summary>
        public const string REMARK_FIELD = "remark";
        /// <summary>
        /// 列名-planFlag
        /// </summary>
        public const string FLAG_FIELD = "planFlag";
        /// <summary>
        /// 列名-pRecType
        /// </summary>
        public const string PREC_TYPE_FIELD = "pRecType";
        /// <summary>
        /// 列名-updateTime
        /// </summary>
        public const string UPDATETIME_FIELD = "updateTime";
        /// <summary>
        /// 列名-lastBuildTime
        /// </summary>
        public const string LAST_BUILD_TIME_FIELD = "lastBuildTime";

        private string _planId;
        private string _name;
        /// <summary>
        /// _type, _planFlag and _pRecType are bytes, so stored values must lie between 0 and 255 or
        /// byte.Parse throws OverflowException.
        /// </summary>
        private byte _type;
        private string _remark;
        private string _freq;
        private DateTime _beginDate;
        /// <summary>
        /// No end date and no recorded done date are both kept as null rather than as a sentinel
        /// date.
        /// </summary>
        private DateTime? _endDate;
        private DateTime? _doDate;
        private int _doTimes;
        private int _doSum;
        private bool _autoDo;
        private decimal _money;
        private string _cateId;
        private string _occuPerId;
        private string _accMainId;
        private string _accOutId;
        private byte _planFlag;
        private byte _pRecType;
        private DateTime _updateTime;
        private DateTime _lastBuildTime;

        /// <summary>
        /// 构造：根据属性集合
        /// </summary>
        public PlanInfo(NameValueCollection v)
        {
            // Keys must match those PlanDAL.getByID adds; where a constant serves as the key, its
            // value is that key, so changing the constant changes which entry is read.
            _planId = (v["planId"] == null) ? "" : v["planId"];
            _name = v["name"];
            // type and beginDate have no default: a missing value makes byte.Parse or
            // DateTime.Parse throw ArgumentNullException.
            _type = byte.Parse(v["type"]);
            _remark = (v[REMARK_FIELD] == null) ? "" : v[REMARK_FIELD];
            _freq = v["freq"];
            _beginDate = DateTime.Parse(v["beginDate"]);
            // An absent or empty endDate or doDate leaves the field null.
            if (!string.IsNullOrEmpty(v["endDate"]))
                _endDate = DateTime.Parse(v["endDate"]);
            if (!string.IsNullOrEmpty(v[DO_DATE_FIELD]))
                _doDate = DateTime.Parse(v[DO_DATE_FIELD]);
            // A missing doTimes gives -1 and a missing doSum gives 0; an empty string is still
            // passed to int.Parse and throws FormatException.
            _doTimes = (v["doTimes"] == null) ? -1 : int.Parse(v["doTimes"]);
            _doSum = (v[DO_SUM_FIELD] == null) ? 0 : int.Parse(v[DO_SUM_FIELD]);
            // A missing autoDo means false; otherwise the text must be one bool.Parse accepts,
            // such as True or false.
            _autoDo = (v["autoDo"] != null) && bool.Parse(v["autoDo"]);
            _money = (v["money"] == null) ? 0 : decimal.Parse(v["money"]);
            _cateId = (v["cateId"] == null) ? "" : v["cateId"];
            _occuPerId = (v["occuPerID"] == null) ? "" : v["occuPerID"];
            _accMainId = (v["accMainId"] == null) ? "" : v["accMainId"];
            _accOutId = (v["accOutId"] == null) ? "" : v["accOutId"];
            _planFlag = (v[FLAG_FIELD] == null) ? (byte)0 : byte.Parse(v[FLAG_FIELD]);
            _pRecType = (v[PREC_TYPE_FIELD] == null) ? (byte)0 : byte.Parse(v[PREC_TYPE_FIELD]);
            // updateTime falls back to the current local time and lastBuildTime to 1000-01-01, a
            // far-past value like the one a rebuilding editPlan writes.
            _updateTime = string.IsNullOrEmpty(v[UPDATETIME_FIELD]) ? DateTime.Now : DateTime.Parse(v[UPDATETIME_FIELD]);
            _lastBuildTime = string.IsNullOrEmpty(v[LAST_BUILD_TIME_FIELD]) ? DateTime.Parse("1000-01-01") : DateTime.Parse(v[LAST_BUILD_TIME_FIELD]);
        }

        /// <summary>
        /// 最后制作条目时间
        /// </summary>
        public DateTime LastBuildTime
        {
            // Holds 1000-01-01 when the source carried no value.
            get { return _lastBuildTime; }
        }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime UpdateTime
        {
            get { return _updateTime; }
        }

        /// <summary>
        /// 提醒方式
        /// </summary>
        public byte PRecType
        {
            get { return _pRecType; }
        }

        /// <summary>
        /// 计划总数
        /// </summary>
        public int DoSum
        {
            // Grows by one with each addPlanItem and drops to 0 on a rebuilding editPlan;
            // delPlanItemOne leaves it unchanged.
            get { return _doSum; }
        }

        /// <summary>
        /// 上次操作日期
        /// </summary>
        public DateTime? DoDate
        {
            // Null until setPlanDoed has recorded a date for the plan.
            get { return _doDate; }
        }

        /// <summary>
        /// 计划操作次数
        /// </summary>
        public int DoTimes
        {
            // -1 when the source carried no doTimes.
            get { return _doTimes; }
        }

        /// <summary>
        /// 出账户ID
        /// </summary>
        public string AccOutID
        {
            // The value "share" makes setPlanFlag with flag 201 close the main account instead of
            // updating the flag.
            get { return _accOutId; }
            set { _accOutId = value; }
        }

        /// <summary>
        /// 入账户ID
        /// </summary>
        public string AccMainID
        {
            get { return _accMainId; }
            set { _accMainId = value; }
        }

        /// <summary>
        /// 职业ID
        /// </summary>
        public string OccuPerID
        {
            get { return _occuPerId; }
            set { _occuPerId = value; }
        }

        /// <summary>
        /// 类型ID
        /// </summary>
        public string CateID
        {
            get { return _cateId; }
        }

        /// <summary>
        /// 计划金额
        /// </summary>
        public decimal Money
        {
            // 0 when the source carried no amount.
            get { return _money; }
        }

        /// <summary>
        /// 是否自动操作
        /// </summary>
        public bool IsAutoDo
        {
            get { return _autoDo; }
        }

        /// <summary>
        /// 计划周期
        /// </summary>
        public string Freq
        {
            get { return _freq; }
        }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime BeginDate
        {
            get { return _beginDate; }
        }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate
        {
            // Null is written to the database as SQL null by add and editPlan.
            get { return _endDate; }
        }

        /// <summary>
        /// 计划ID
        /// </summary>
        public string PlanID
        {
            // Empty when the source carried no id; PlanDAL.add returns the new id without
            // assigning it here.
            get { return _planId; }
            set { _planId = value; }
        }

        /// <summary>
        /// 计划名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 计划类型
        /// </summary>
        public byte PlanType
        {
            // Written only at insert, since editPlan does not update this column.
            get { return _type; }
        }

        /// <summary>
        /// 计划状态
        /// </summary>
        public byte PlanFlag
        {
            get
            {
                // 0 marks an effective plan, the value getPlanInEffect filters on.
                return _planFlag;
            }
        }

        /// <summary>
        /// 注释
        /// </summary>
        public string Remark
        {
            // The constructor turns a missing remark into an empty string, and escText passes a
            // null assigned here through as null.
            get { return _remark; }
            set { _remark = value; }
        }
    }
}
