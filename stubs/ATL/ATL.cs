// Stand-in for the ATL types that Module1 uses: CComBSTR, COleDateTime, CString (er), the COM
// smart pointers over their bases and the pointee views their operator-> returns, and the helpers
// Module1 calls. Members only as Module1 touches them.
using System;

namespace ATL
{
    internal unsafe struct CComBSTR { internal char* m_str; }

    internal struct COleDateTime
    {
        internal double m_dt;
        internal DateTimeStatus m_status;

        internal enum DateTimeStatus { error = -1, valid = 0, invalid = 1, @null = 2 }
    }

    /// <summary>CString: a heap copy of its text, or null for an empty string.</summary>
    internal unsafe struct er { internal char* m_pszData; }

    // Pointee views (what operator-> of a smart pointer hands out).
    internal struct ou { }
    internal struct ow { }
    internal struct oy { }
    internal struct pn { }
    internal struct pq { }
    internal struct ps { }
    internal struct pu { }

    // Smart pointer bases: each holds one interface pointer.
    internal unsafe struct ot { internal ou* m_pObject; }
    internal unsafe struct ov { internal ow* m_pObject; }
    internal unsafe struct ox { internal IPropertyDescription* m_pObject; }
    internal unsafe struct pm { internal pn* m_pObject; }
    internal unsafe struct po { internal pq* m_pObject; }
    internal unsafe struct pr { internal ps* m_pObject; }
    internal unsafe struct pt { internal IEnumSTATPROPSTG* m_pObject; }
    internal struct se { internal int m_nValue; }

    // Smart pointers over the bases above.
    internal struct op { internal ot _base; }
    internal struct oq { internal ov _base; }
    internal struct os { internal ox _base; }
    internal struct ph { internal pm _base; }
    internal struct pi { internal po _base; }
    internal struct pj { internal pr _base; }
    internal struct pk { internal pt _base; }
    internal struct qe { internal se _base; }
}

internal unsafe partial class Module1
{
    /// <summary>Assigns a COM pointer: takes a reference on the new one, drops the old one.</summary>
    internal static IUnknown* bdw(IUnknown** pp, IUnknown* lp)
    {
        if (lp != null)
            lp->AddRef();
        if (*pp != null)
            (*pp)->Release();
        *pp = lp;
        return lp;
    }

    private static void ReleaseObject(void* pObject)
    {
        if (pObject != null)
            ((IUnknown*)pObject)->Release();
    }

    internal static void bwj(ATL.ot* a) => ReleaseObject(a->m_pObject);
    internal static void bwo(ATL.ov* a) => ReleaseObject(a->m_pObject);
    internal static void bwt(ATL.ox* a) => ReleaseObject(a->m_pObject);
    internal static void bys(ATL.pm* a) => ReleaseObject(a->m_pObject);
    internal static void byx(ATL.po* a) => ReleaseObject(a->m_pObject);
    internal static void bzc(ATL.pr* a) => ReleaseObject(a->m_pObject);
    internal static void bzh(ATL.pt* a) => ReleaseObject(a->m_pObject);

    /// <summary>SYSTEMTIME to an OLE Automation date; 0 when the time is not a valid date.</summary>
    internal static int bui(_SYSTEMTIME* lpSystemTime, double* pvtime)
    {
        try
        {
            *pvtime = new DateTime(lpSystemTime->wYear, lpSystemTime->wMonth, lpSystemTime->wDay,
                lpSystemTime->wHour, lpSystemTime->wMinute, lpSystemTime->wSecond, lpSystemTime->wMilliseconds).ToOADate();
            return 1;
        }
        catch (ArgumentException)
        {
            return 0;
        }
    }

    /// <summary>Sets the date from its parts and returns the new status (0 = valid).</summary>
    internal static int buk(ATL.COleDateTime* a, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
    {
        _SYSTEMTIME st = new _SYSTEMTIME
        {
            wYear = (ushort)nYear, wMonth = (ushort)nMonth, wDay = (ushort)nDay,
            wHour = (ushort)nHour, wMinute = (ushort)nMin, wSecond = (ushort)nSec,
        };
        a->m_status = bui(&st, &a->m_dt) != 0 ? ATL.COleDateTime.DateTimeStatus.valid : ATL.COleDateTime.DateTimeStatus.invalid;
        return (int)a->m_status;
    }

    internal static void cdo(ATL.se* a, int nValue) => a->m_nValue = nValue;

    /// <summary>Sets a CString from text, copying it.</summary>
    internal static void erSet(ATL.er* a, char* psz)
    {
        int nLength = 0;
        while (psz != null && psz[nLength] != '\0')
            nLength++;
        char* pszOld = a->m_pszData;
        a->m_pszData = (char*)cjv((uint)(nLength + 1) * 2);
        memmove(a->m_pszData, psz, (uint)nLength * 2);
        a->m_pszData[nLength] = '\0';
        if (pszOld != null)
            cig(pszOld);
    }

    /// <summary>CString equals text.</summary>
    internal static bool bhl(ATL.er* a, char* psz)
    {
        char* p = a->m_pszData;
        if (p == null || psz == null)
            return (p == null || *p == '\0') && (psz == null || *psz == '\0');
        for (; *p == *psz; p++, psz++)
            if (*p == '\0')
                return true;
        return false;
    }
}
