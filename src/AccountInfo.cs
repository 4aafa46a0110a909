/*
 * Holds one account row as read-only values parsed from a NameValueCollection, the form that
 * AccountDAL.getByID builds. The constants name the table and its columns, but the constructor
 * reads two values under the keys "name" and "flag" instead. All parsing happens once in the
 * constructor, and the properties only return the stored fields.
 */
using System;
using System.Collections.Specialized;

namespace Selvetix.Finance.DataAccess
{
    public class AccountInfo
    {
        public const string ACCOUNT_TABLE = "tbAccount";

        public const string ID_FIELD = "accID"; 
        public const string NAME_FIELD = "accName";
        public const string TYPE_FIELD = "accType";
        public const string REMARK_FIELD = "remark";
        public const string ACC_NO_FIELD = "accNO";
        public const string OWNER_ID_FIELD = "ownerID";
        public const string ORGAN_ID_FIELD = "organID";
        public const string MONEY_NAME_FIELD = "moneyName";
        public const string TOTAL_FIELD = "total";
        public const string BALANCE_FIELD = "balance";
        public const string BEGIN_DATE_FIELD = "beginDate";
        public const string FLAG_FIELD = "accFlag";
        public const string SORT_NO_FIELD = "sortNO";

        string _accID;
        string _name;
        byte _type;
        string _remark;
        string _accNO;
        string _ownerID;
        string _organID;
        string _moneyName;
        /// <summary>
        /// Stays null when the total text is missing or empty.
        /// </summary>
        decimal? _total;
        decimal _balance;
        DateTime _beginDate;
        byte _accFlag;

        public AccountInfo(NameValueCollection v)
        {
            // A missing ID, account number, owner or organ becomes an empty string. Name, remark
            // and money name stay null when absent.
            _accID = v[ID_FIELD]==null?"":v[ID_FIELD];
            _accNO = v[ACC_NO_FIELD] == null ? "" : v[ACC_NO_FIELD];
            _name = v["name"];
            // byte.Parse accepts only 0 to 255, and the types used elsewhere (21, 51, 61, 101)
            // fit. Missing or non-numeric text throws.
            _type = byte.Parse(v[TYPE_FIELD]);
            _remark = v[REMARK_FIELD];            
            _ownerID = v[OWNER_ID_FIELD] == null ? "" : v[OWNER_ID_FIELD];
            _organID = v[ORGAN_ID_FIELD] == null ? "" : v[ORGAN_ID_FIELD];
            _moneyName = v[MONEY_NAME_FIELD];
            // IsNullOrEmpty covers both a missing key and the empty text that a database null
            // becomes, so either case leaves Total null.
            if(!string.IsNullOrEmpty(v[TOTAL_FIELD]))
            {
                _total = decimal.Parse(v[TOTAL_FIELD]);
            }
            // Balance and begin date are parsed in the current culture, the same culture that
            // produced the text getByID passes in. A missing value throws.
            _balance = decimal.Parse(v[BALANCE_FIELD]);
            _beginDate = DateTime.Parse(v[BEGIN_DATE_FIELD]);
            _accFlag = byte.Parse(v["flag"]);
        }

        public string AccID
        {
            get { return _accID; }
        }
        public string Name
        {
            get { return _name; }
        }
        public byte Type
        {
            get { return _type; }
        }

        public string Remark
        {
            get { return _remark; }
        }
        public string AccNO
        {
            get { return _accNO; }
        }
        

        public string OwnerID
        {
            get { return _ownerID; }
        }
        public string OrganID
        {
            get { return _organID; }
        }
        public string MoneyName
        {
            get { return _moneyName; }
        }
        public Nullable<decimal> Total
        {
            get { return _total; }
        }
        public decimal Balance
        {
            get { return _balance; }
        }
        public DateTime BeginDate
        {
            get { return _beginDate; }
        }
        public byte AccFlag
        {
            get { return _accFlag; }
        }
    }
}
