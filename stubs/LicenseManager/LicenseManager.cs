// Stand-in for the licence-manager module that CLicense loads (a licence service). It always
// refuses: reading a licence file fails with a nonzero code, loads no module and sets nothing.
internal unsafe partial class Module1
{
    internal const int LICMGR_E_NOLICENSE = 1;

    internal static int LicMgr_ReadLicenseFile(CLicense* pLicense, CLicenseSrhMgr* pData, int nFlags) => LICMGR_E_NOLICENSE;
}
