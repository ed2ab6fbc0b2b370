// Stand-in for the ATL types that Module1 uses: CComBSTR, COleDateTime, CString, the COM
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
    internal unsafe struct CString { internal char* m_pszData; }

    /// <summary>What operator-> of a smart pointer hands out.</summary>
    internal struct _NoAddRefReleaseOnCComPtr<T> where T : unmanaged { }

    /// <summary>Smart pointer base: holds one interface pointer.</summary>
    internal unsafe struct CComPtrBase<T> where T : unmanaged { internal T* m_pObject; }
    internal struct se { internal int m_nValue; }

    internal struct CComPtr<T> where T : unmanaged { internal CComPtrBase<T> _base; }
    internal struct qe { internal se _base; }
}

internal unsafe partial class Module1
{
    /// <summary>Assigns a COM pointer: takes a reference on the new one, drops the old one.</summary>
    internal static IUnknown* AtlComPtrAssign(IUnknown** pp, IUnknown* lp)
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

    internal static void Destruct<T>(ATL.CComPtrBase<T>* a) where T : unmanaged => ReleaseObject(a->m_pObject);

    /// <summary>SYSTEMTIME to an OLE Automation date; 0 when the time is not a valid date.</summary>
    internal static int AtlConvertSystemTimeToVariantTime(_SYSTEMTIME* lpSystemTime, double* pvtime)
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
    internal static int SetDateTime(ATL.COleDateTime* a, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
    {
        _SYSTEMTIME st = new _SYSTEMTIME
        {
            wYear = (ushort)nYear, wMonth = (ushort)nMonth, wDay = (ushort)nDay,
            wHour = (ushort)nHour, wMinute = (ushort)nMin, wSecond = (ushort)nSec,
        };
        a->m_status = AtlConvertSystemTimeToVariantTime(&st, &a->m_dt) != 0 ? ATL.COleDateTime.DateTimeStatus.valid : ATL.COleDateTime.DateTimeStatus.invalid;
        return (int)a->m_status;
    }

    internal static void cdo(ATL.se* a, int nValue) => a->m_nValue = nValue;

    /// <summary>Sets a CString from text, copying it.</summary>
    internal static void Assign(ATL.CString* a, char* psz)
    {
        int nLength = 0;
        while (psz != null && psz[nLength] != '\0')
            nLength++;
        char* pszOld = a->m_pszData;
        a->m_pszData = (char*)@new((uint)(nLength + 1) * 2);
        memmove(a->m_pszData, psz, (uint)nLength * 2);
        a->m_pszData[nLength] = '\0';
        if (pszOld != null)
            delete(pszOld);
    }

    /// <summary>CString equals text.</summary>
    internal static bool IsEqual(ATL.CString* a, char* psz)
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
