/*
 * Holds two data types for income and expense records. RecordSearchSelect is a read-only set of
 * query filters whose date range is widened to whole days when it is built. RecordInfo is a single
 * record read from a NameValueCollection of form-style keys, together with table and column name
 * constants and two byte-backed enums for record kinds. The RecordInfo constructor turns strings
 * into decimals, ints, dates, booleans and enum values. Optional keys become null or an empty
 * string, while required keys throw when they are absent or malformed.
 */
using System;
using System.Collections.Specialized;

namespace Selvetix.Finance.DataAccess
{
    /// <summary>
    /// 收支记录查询条件
    /// </summary>
    public class RecordSearchSelect
    {
        private DateTime _startDate;
        private DateTime _endDate;
        private string _accId;
        private string _perId;
        private string _remark;
        private string _cateId;
        private bool _isLevOne;
        /// <summary>
        /// The money bounds are kept as raw strings and are not parsed or checked here, so an empty
        /// or non-numeric bound passes through unchanged.
        /// </summary>
        private string _minMoney;
        private string _maxMoney;
        private string _recType;

        public RecordSearchSelect(DateTime startDate, DateTime endDate, string accId, string perId, string cateId,bool isLevOne,
            string remark, string minMoney, string maxMoney,string recType)
        {
            //startDate-endDate只需获得日期部分
            _startDate = DateTime.Parse(startDate.ToShortDateString() + " 0:0:0");
            // Both ends are rebuilt by formatting the date with ToShortDateString and parsing it
            // back, so any time of day is dropped and replaced. The start becomes midnight and the
            // end becomes 23:59:59 of the same day, which makes the range cover the whole final
            // day. The round trip depends on the current culture's short date format.
            _endDate = DateTime.Parse(endDate.ToShortDateString() + " 23:59:59");
            _accId = accId;
            _perId = perId;
            _cateId = cateId;
            _isLevOne = isLevOne;//类别是否为一级类别
            _remark = remark;
            _minMoney = minMoney;
            _maxMoney = maxMoney;
            _recType = recType;
        }

        ///账目类型
        public string RecType
        {
            get { return _recType; }
        }
        ///金额下限
        public string MinMoney
        {
            get { return _minMoney; }
        }
        ///金额上限
        public string MaxMoney
        {
            get {return _maxMoney;}
        }
        ///备注内容
        public string Remark
        {
            get {return _remark;}
        }
        /// 选择的起始日期
        public DateTime StartDate
        {
		    get { return _startDate; }
        }
        /// 选择的截止日期
        public DateTime EndDate
        {
		    get { return _endDate; }
        }
        /// 账户ID
        public string AccId
        {
		    get { return _accId; }
        }
        /// 人员ID
        public string PerId
        {
		    get { return _perId; }
        }
        /// 类别ID
        public string CateId
        {
            get { return _cateId; }
        }
        /// 类别是否为一级类别
        public bool IsLevOne
        {
            get { return _isLevOne; }
        }
    }
    /// <summary>
    /// 收支记录
    /// 账目类型取值范围
    //	常规	0
    //	开户	5
    //	调整余额	8
    //	收入	11
    //	支出	15
    //	转账	18
    //	偶然	11
    //	债权收款	21
    //	债权追加	25
    //  投资	21
    //	债务偿还	31
    //	债务追加	35
    //	固定资产付款	41
    //	固定资产卖出	42
    //	投资买入	51
    //	投资卖出	52
    //	保险费支付	61
    //	其他	201
    /// </summary>
    public class RecordInfo
    {
        /// <summary>
        /// These constants name the table and columns used for storage. DO_ID_FIELD, DO_TYPE_FIELD
        /// and REC_TYPE_FIELE also serve as lookup keys in the RecordInfo constructor.
        /// </summary>
        public const string RECORD_TABLE = "tbRecord";
        public const string ID_FIELD = "RecordID";
        public const string ACC_ID_FIELD = "AccID";
        public const string CATE_ID_FIELD = "CateID";
        public const string CATE_ID_1_FIELD = "CateID1";
        public const string CATE_ID_2_FIELD = "CateID2";
        public const string IN_FIELD = "RecIn";
        public const string OUT_FIELD = "RecOut";
        public const string IN_DEF_FIELD = "RecInDef";
        public const string OUT_DEF_FIELD = "RecOutDef";
        public const string QUANTITY_FIELD = "Quantity";
        public const string OCCU_DATE_FIELD = "OccuDate";
        public const string OCCU_PER_ID_FIELD = "OccuPerID";
        public const string REMARK_FIELD = "Remark";
        public const string DO_TYPE_FIELD = "doType";
        public const string DO_ID_FIELD = "doID";
        public const string IS_MAIN_FIELD = "IsMain";
        public const string REC_TYPE_FIELE = "recType";

        //账目类型
        public enum emTallyType : byte
        {
            开户 = 5,
            调整余额 =8,
            收入 = 11,
            支出=15,
            转账 = 18,
            
            债权收款=21,
            债权追加=25,
            
            债务偿还=31,
            债务追加=35,
             
            固定资产付款=41,
            固定资产卖出 = 42,
            
            投资买入=51,
            投资卖出 = 52,
            保险费支付=61
        }
        //账目种类
        public enum emRecType : byte
        {
            /// <summary>
            /// These values are stored separately from emTallyType, so 11 and 21 appear in both
            /// enums with different names.
            /// </summary>
            常规= 0,
            偶然= 11,
            投资= 21,
            其他 = 201
        }

        private string _recordID;//ID
        private string _accID;
        private string _cateID1;
        private string _cateID2;
        private decimal? _in;//收入金额
        private decimal? _out;//支出金额
        private decimal? _inDef;//外币收入金额
        private decimal? _outDef;//外币支出金额
        private int? _quantity;//数量
        private DateTime _occuDate;//日期
        private string _occuPerID;//人员
        private emTallyType _doType;//账目类型
        private string _doID;//账目类型ID
        private bool _isMain;//是否为主记录
        private string _remark;
        private emRecType _recType;//账目种类
       
        public RecordInfo(NameValueCollection v)
        {
            _recordID = v["recordID"];
            _accID = v["accID"];
            _cateID1 = v["cateID1"];
            // A missing cateID2 becomes an empty string, whereas a missing cateID1 stays null.
            _cateID2 = v["cateID2"] == null ? "" : v["cateID2"];
            // An absent amount leaves the field null, but a present empty or non-numeric string
            // makes decimal.Parse throw a FormatException. The parse uses the current culture's
            // decimal separator.
            if (v["in"] != null)
            {
                _in = decimal.Parse(v["in"]);
            }
            if (v["out"] != null)
            {
                _out = decimal.Parse(v["out"]);
            }

            if (v["inDef"] != null)
            {
                _inDef = decimal.Parse(v["inDef"]);
            }
            if (v["outDef"] != null)
            {
                _outDef = decimal.Parse(v["outDef"]);
            }

            // The quantity follows the same rule: an absent key gives null, and a present value
            // must parse as an int.
            if (v["quantity"] != null)
            {
                _quantity = int.Parse(v["quantity"]);
            }

            // occuDate is required, and a missing key makes DateTime.Parse throw.
            _occuDate = DateTime.Parse(v["occuDate"]);
            _occuPerID = v["occuPerId"] == null ? "" : v["occuPerId"];

            _doID = v[DO_ID_FIELD];
            // bool.Parse accepts only "true" or "false", ignoring case and surrounding spaces, so
            // "1" or "on" throws a FormatException.
            _isMain = bool.Parse(v["isMain"]);
            // The string is parsed as a byte and then cast. For example, "18" gives 转账, "7" gives
            // an unnamed value 7, and "300" throws an OverflowException.
            _doType = (emTallyType)byte.Parse(v[DO_TYPE_FIELD]);
            // The same byte parsing applies here: "201" maps to 其他.
            _recType = (emRecType)byte.Parse(v[REC_TYPE_FIELE]);
            _remark = v["remark"];
        }
        //是否为主记录
        public bool IsMain
        {
            get{return _isMain;}
            set { _isMain = value; }
        }
        //账目类型
        public emTallyType DoType
        {
		    get { return _doType; }
            set { _doType = value; }
        }
        //账目种类
        public emRecType RecType
        {
            get { return _recType; }
            set { _recType = value; }
        }
        //账目类型ID
        public string DoID
        {
		    get { return _doID; }
            set { _doID = value; }
        }
        //收入金额
        public decimal? RecIn
        {
		    // A null value means the key was absent, which is different from an amount of zero.
		    get { return _in; }
        }
        //支出金额
        public decimal? RecOut
        {
		    get { return _out; }
        }
        //外币收入金额
        public decimal? RecInDef
        {
            get { return _inDef; }
        }
        //外币支出金额
        public decimal? RecOutDef
        {
            get { return _outDef; }
        }
        //数量
        public int? Quantity
        {
            get { return _quantity; }
        }
        //日期
        public DateTime OccuDate
        {
		    get { return _occuDate; }
        }
        //人员
        public string OccuPerID
        {
		    get { return _occuPerID; }
        }
        //ID
        public string RecordID
        {
		    get{return _recordID;}
        }
        //账户ID
        public string AccID
        {
		    get{return _accID;}
            set { _accID = value; }
        }
        public string CateID1
        {
		    get { return _cateID1; }
        }
        public string CateID2
        {
		    get { return _cateID2; }
        }

        public string Remark
        {
		    get { return _remark; }
        }
    }
}
