/*
 * Declares plain value holders and mode constants with no behavior; eAppMode uses explicit hex
 * values, and eNone is zero.
 */
namespace SearchManager.ManageData
{
    /// <summary>gqgqɌバ</summary>
    public struct LINKEXT
    {
        /// <summary>p̊ṸCu</summary>
        public string Ext;
        /// <summary>֘QƊgq</summary>
        public string LinkExt;
    }

    /// <summary>藗[h</summary>
    public enum eAppMode
    {
        eNone       = 0x00000000,
        eSearchOnly = 0x00000001,
        eManage     = 0x00000002,
    }

    /// <summary>؂蕶</summary>
    public struct SEPARATECHARA
    {
        public string str;
    }

}
