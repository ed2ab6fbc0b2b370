// The native licence data and licence-manager handles behind CheckLicense.

/// <summary>The licence data that CheckLicense reads; all zero until a licence file is loaded.</summary>
internal struct CLicenseSrhMgr
{
    internal byte m_ucSerialNo;
    internal byte m_ucLicenseType;
    internal int m_nLimit;
    internal int m_nYear;
    internal int m_nMonth;
    internal int m_nDay;
    // Set by a loaded licence: SearchManager, CADSUPER and CADdownloadSW.
    internal int field12;
    internal int field13;
    internal int field14;
    internal int field15;
}

/// <summary>The loaded licence-manager module and its interfaces.</summary>
internal unsafe struct CLicense
{
    internal void* hInst;
    internal void* pLicMgrAdmin;
    internal void* pLicMgrCmn;
    internal void* pLicInfo;
    internal void* pEnumKeyInfo;
    internal void* pEnumRegKeyInfo;
}

internal unsafe struct CLicenseKC
{
    internal void* hInst;
}

internal unsafe partial class Module1
{
    /// <summary>Reads the licence file into a through the licence manager; nonzero = failed.</summary>
    internal static int Lic_LoadFile(CLicenseSrhMgr* a, int nFlags)
    {
        CLicense license = default;
        int res = LicMgr_ReadLicenseFile(&license, a, nFlags);
        bzz(&license);
        return res;
    }

    internal static bool Lic_IsValid(CLicenseSrhMgr* a) => a->field12 != 0;

    internal static bool Lic_CADSUPER(CLicenseSrhMgr* a) => a->field13 != 0;

    internal static bool Lic_CADSW(CLicenseSrhMgr* a) => a->field14 != 0;
}
