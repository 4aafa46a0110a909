/*
 * Holds one row of TBPerOrg as read-only values set in the constructor, with its table and column
 * names as constants.
 */
namespace Selvetix.Finance.DataAccess{
    public class PerOrgInfo
    {
        public const string PERORG_TABLE = "TBPerOrg";
        public const string ID_FIELD = "PerOrgID";
        public const string NAME_FIELD = "PerOrgName";
        public const string TYPE_FIELD = "PerOrgType";
        public const string REMARK_FIELD = "Remark";
        /// <summary>
        /// sortNO is named as a column but is not stored in this class.
        /// </summary>
        public const string SORT_NO_FIELD = "sortNO";
        string _perOrgID; 
        string _perOrgName;
        byte _perOrgType;
        string _remark;

        public PerOrgInfo(string id, string name, byte type, string remark)
        {
            this._perOrgID = id;
            this._perOrgName = name;
            this._perOrgType = type;
            this._remark = remark;
        }

        /// <summary>
        /// Returns the PerOrgID value.
        /// </summary>
        public string ID
        {
            get { return _perOrgID; }
        }

        public string PerOrgName
        {
            get { return _perOrgName; }
        }

        public byte PerOrgType
        {
            get { return _perOrgType; }
        }

        public string Remark
        {
            get { return _remark; }
        }
    }
}
