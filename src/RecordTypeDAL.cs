namespace Selvetix.Finance.DataAccess
{
    /// <summary>
    /// Record type codes, as RecordInfo.emTallyType numbers them.
    /// </summary>
    public sealed class RecordTypeDAL
    {
        public enum emTransferType : byte
        {
            trasfer = 18
        }
    }
}
