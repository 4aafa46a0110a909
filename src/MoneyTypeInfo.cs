/*
 * Holds one money type row as read-only values set once in the constructor, with its table and
 * column names as constants.
 */
using System;

namespace Selvetix.Finance.DataAccess
{
    public class MoneyTypeInfo
    {
        /// <summary>
        /// All seven names are declared in one statement. Ab_FIELD names column ab, whose value the
        /// Ab property returns.
        /// </summary>
        public const string MONEY_TYPE_TABLE = "TBMoneyType", NAME_FIELD = "MoneyName", RATE_FIELD = "Rate",
                            UPDATE_FIELD = "UpdateTime", IS_DEF_FIELD = "IsDef", SORT_NO_FIELD = "sortNO", Ab_FIELD = "ab";
        string _moneyName;
        decimal _rate;
        bool _isDef;
        string _ab;
        DateTime _updateTime;

        /// <summary>
        /// sortNO has a column constant but no field or parameter in this class.
        /// </summary>
        public MoneyTypeInfo(string name,string ab, decimal rate, bool isDef, DateTime updateTime)
        {
            this._moneyName = name;
            this._ab = ab;
            this._rate = rate;
            this._isDef = isDef;
            this._updateTime = updateTime;
        }

        public string Name
        {
            get { return _moneyName; }
        }
        public string Ab
        {
            get { return _ab; }
        }
        public DateTime UpdateTime
        {
            get { return _updateTime; }
        }

        public decimal Rate
        {
            get { return _rate; }
        }

        public bool IsDef
        {
            get { return _isDef; }
        }
    }
}
