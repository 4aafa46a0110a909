/*
 * Holds one income or expense category as read-only values set by a constructor, with the
 * tbCateInOut table and column names as constants. emCateType gives CateOut the value 0 and CateIn
 * the value 1. The two constructors differ only in parentName, and the first one leaves ParentName
 * null.
 */
namespace Selvetix.Finance.DataAccess
{
    public class CateInfo
    {
        public enum emCateType : int
        {
            CateOut = 0,
            CateIn = 1
        }

        public const string ID_FIELD = "cateId";
        public const string NAME_FIELD = "cateName";
        public const string TYPE_FIELD = "cateType";
        public const string REMARK_FIELD = "remark";

        public const string PARENT_ID_FIELD = "parentID";
        public const string IS_SYS_FIELD = "IsSys";
        public const string IS_HIDE_FIELD = "IsHide";
        public const string SORT_NO_FIELD = "sortNO";
        public const string LEVEL_FIELD = "cateLevel";
        public const string CATE_INOUT_TABLE = "tbCateInOut";

        string _cateID;
        string _name;
        string _parentID, _parentName;
        byte _cateType;
        /// <summary>
        /// Level is stored exactly as given; nothing here ties it to the parent's level.
        /// </summary>
        byte _level;       
        string _remark;

        /// <summary>
        /// Use this constructor when the parent's name is not needed; ParentName then returns null.
        /// </summary>
        public CateInfo(string id, string name, byte type,  string parentId, string remark, byte level)
        {
            this._cateID = id;
            this._name = name;
            this._cateType = type; 
            this._parentID = parentId;
            this._remark = remark;
            this._level = level;
        }

        /// <summary>
        /// Sets the same fields as the first constructor, plus the parent's display name.
        /// </summary>
        public CateInfo(string id, string name, byte type, string parentId, string remark, byte level, string parentName)
        {
            this._cateID = id;
            this._name = name;
            this._cateType = type;
            this._parentID = parentId;
            this._remark = remark;
            this._level = level;
            this._parentName = parentName;
        }

        public string Remark
        {
            get { return _remark; }
        }

        public byte Level
        {
            get { return _level; }
        }

        public byte CateType
        {
            get { return _cateType; }
        }

        public string CateID
        {
            get { return _cateID; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string ParentID
        {
            get { return _parentID; }
        }

        public string ParentName
        {
            get { return _parentName; }
        }
    }
}
