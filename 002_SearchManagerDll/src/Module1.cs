using System;
using System.Runtime.InteropServices;
using ATL;
using BOOL = System.Int32;
using UINT = System.UInt32;

internal unsafe partial class Module1
{
    internal static uint bsh(std.ni* a)
    {
        // The std.hy member at byte offset 12 of std.ni is the argument here; bsm, bsn, bts and
        // btu pass the same address to their copy helpers.
        return bdt((std.hy*)((nint)a + 12));
    }

    internal static uint bsi(std.ni* a, uint _Count)
    {
        uint _Ncap;
        _Ncap = bsg(a);
        // did the required capacity wraparound?
        _Ncap = bsh(a) - _Ncap / 2 < _Ncap ? 0 : _Ncap + _Ncap / 2;
        // If adding half the capacity would pass the bsh limit, the line above leaves _Ncap at 0,
        // so the result falls back to exactly _Count. Example: capacity 10 gives 15, and a request
        // for 20 then gives 20.
        if (_Ncap < _Count)
            _Ncap = _Count; // grow by 50% or at least to _Count

        return _Ncap;
    }

    internal static void bsk(std.ni* a, char* b, char* h)
    {
    }

    internal static char* bsm(std.ni* a, char* _First, char* _Last, char* _Ptr)
    {
        char* n;
        n = bst(_First, _Last, _Ptr, (std.hy*)((nint)a + 12));
        return n;
    }

    internal static char* bsn(std.ni* a, std.lq _First, std.lq _Last, char* _Ptr)
    {
        char* n;
        n = bsu(_First, _Last, _Ptr, (std.hy*)((nint)a + 12));
        return n;
    }

    internal static char* bst(char* _First, char* _Last,
        char* _Dest, std.hy* _Al)
    {
        char* result;
        std._Scalar_ptr_iterator_tag _Tag = brw(_First, _Dest);
        result = bte(_First, _Last, _Dest, _Al,
            btd(_First), _Tag);
        return result;
    }

    internal static char* bsv(char* _Src)
    {
        char* _Iter = _Src;
        return (_Iter);
    }

    internal static void bsw(char* _First, char* _Mid, char* _Last,
        std.random_access_iterator_tag _Data_cat)
    {
        bti(_First, _Mid, _Last,
            bth(_First),
            btd(_First));
    }

    internal static int btc(std.li* left, std.li* _Right)
    {
        bjj(left, _Right);
        // The pointer difference is in bytes and each element is a 2-byte char, so 10 bytes apart
        // gives 5.
        int _Ans = *(int*)left - *(int*)_Right;
        return (_Ans >> 1); // Bytewise to elementsize..
    }

    internal static char* btd(char* _Ptr)
    {
        return null;
    }

    internal static char* bte(char* _First, char* _Last,
        char* _Dest, std.hy* _Al, char* _Al_val, std._Scalar_ptr_iterator_tag _Tag)
    {
        // _Num counts chars, so memmove gets _Num * 2 bytes. memmove allows the ranges to overlap.
        // The result points just past the last char written, e.g. _Dest + 3 for 3 chars.
        UINT _Num = (UINT)(_Last - _First);
        return (char*)((nint)memmove(_Dest, _First, _Num * 2) + _Num * 2);
    }

    internal static std._Nonscalar_ptr_iterator_tag btf(std.lq* a, char** b)
    {
        return default;
    }

    internal static int* bth(char* a)
    {
        return null;
    }

    /// <summary>
    /// Rotates [_First, _Last) so that _Mid becomes the first element, by walking gcd(length,
    /// shift) cycles with stride _Shift.
    /// </summary>
    internal static void bti(char* _First, char* _Mid, char* _Last,
        int* _Off, char* _First_arg)
    {
        int _Shift = (int)(_Mid - _First);
        int _Count = (int)(_Last - _First);
        // Euclid's algorithm leaves the gcd in _Count. Example: length 6, shift 2 gives 2, so
        // there are two cycles of three elements each.
        for (int _Factor = _Shift; _Factor != 0; )
        {
            int _Tmp = _Count % _Factor;
            _Count = _Factor;
            _Factor = _Tmp;
        }

        // A shift of 0 skips the loop and a shift equal to the length gives a gcd equal to the
        // length, so in both cases the range is left as it is.
        if (_Count < _Last - _First)
        {
            for (; 0 < _Count; --_Count)
            {
                char* _Hole = _First + _Count;
                char* _Next = _Hole;
                char* _Next1 = _Next + _Shift == _Last ? _First : _Next + _Shift;
                while (true)
                {
                    btq(_Next, _Next1);
                    _Next = _Next1;
                    // Step forward by _Shift and wrap past _Last back toward _First. The cycle
                    // ends on returning to _Hole.
                    _Next1 = _Shift < _Last - _Next1
                        ? _Next1 + _Shift
                        : _First + (_Shift - (_Last - _Next1));
                    if (_Next1 == _Hole)
                        break;
                }
            }
        }
    }

    internal static void btj(char* _First, char* _Last, int* _Off,
        std.random_access_iterator_tag _Wrap)
    {
        *_Off = *_Off + (int)(_Last - _First);
    }

    internal static void btk(char** _Where, int _Off,
        std.random_access_iterator_tag _Wrap)
    {
        *(int*)_Where = *(int*)_Where + _Off * 2;
    }

    internal static std.lq* btn(std.lq* a)
    {
        biy((std.li*)a);
        return a;
    }

    internal static void bto(std.hy* _Alval, char* _Pdest, char* _Src)
    {
        btx(_Alval, _Pdest, btw(_Src));
    }

    internal static void btp(std.hy* _Alval, char* _Pdest)
    {
        btv(_Alval, _Pdest);
    }

    internal static void btq(char* _Left, char* _Right)
    {
        bty(_Left, _Right);
    }

    internal static char* bts(std.ni* a, char* _First, char* _Last, char* _Ptr)
    {
        char* n;
        n = bua(_First, _Last, _Ptr, (std.hy*)((nint)a + 12));
        return n;
    }

    internal static char* btu(std.ni* a, char* _First, char* _Last, char* _Ptr)
    {
        char* n;
        n = buc(_First, _Last, _Ptr, (std.hy*)((nint)a + 12));
        return n;
    }

    internal static void btv(std.hy* pVoid, char* _Ptr)
    {
        ben(_Ptr);
    }

    internal static char* btw(char* _Arg)
    {
        char* result = _Arg;
        return result;
    }

    internal static void btz(char* _First, char* _Last, uint* _Off,
        std.random_access_iterator_tag _Wrap)
    {
        *(int*)_Off = *(int*)_Off + (int)(_Last - _First);
    }

    internal static char* bua(char* _First, char* _Last,
        char* _Dest, std.hy* _Al)
    {
        char* result;
        result = bue(_First, _Last, _Dest, _Al,
            clf(_First, _Dest));
        return result;
    }

    internal static void bub(char* _First, char* _Last, uint* _Off,
        std.random_access_iterator_tag _Cat)
    {
        *(int*)_Off = *(int*)_Off + (int)(_Last - _First);
    }

    internal static char* buc(char* _First, char* _Last,
        char* _Dest, std.hy* _Al)
    {
        char* result;
        result = buf(_First, _Last, _Dest, _Al,
               brw(_First, _Dest));
        return result;
    }

    internal static char* bud(char* _Iter)
    {
        return _Iter;
    }

    internal static std._Scalar_ptr_iterator_tag clf(char* a, char* b)
    {
        std._Scalar_ptr_iterator_tag whatever = default;
        return whatever;
    }

    internal static char* bue(char* _First, char* _Last,
        char* _Dest, std.hy* _Al, std._Scalar_ptr_iterator_tag _Tag)
    {
        // Same as bte: the byte count is twice the char count, and the return value is the end of
        // the destination.
        UINT _Num = (UINT)(_Last - _First);
        return (char*)((nint)memmove(_Dest, _First, _Num * 2) + _Num * 2);
    }

    internal static char* buf(char* _First, char* _Last,
        char* _Dest, std.hy* _Al, std._Scalar_ptr_iterator_tag _Tag)
    {
        UINT _Num = (UINT)(_Last - _First);
        return (char*)((nint)memmove(_Dest, _First, _Num * 2) + _Num * 2);
    }

    internal static void delete(void* p, void* v)
    {
    }

    internal static void delete(void* p) => free(p);

    internal static void* @new(UINT n, void* v) => v;

    internal static ATL.COleDateTime* bug(ATL.COleDateTime* a, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
    {
        buk(a, nYear, nMonth, nDay, nHour, nMin, nSec);
        return a;
    }

    internal static BOOL buh(ATL.COleDateTime* a, int nHour, int nMin, int nSec)
    {
        // These fields are day zero of the OLE Automation date, so only the time fraction of m_dt
        // is set.
        return buk(a, 1899, 12, 30, nHour, nMin, nSec);
    }

    internal static BOOL buj(ATL.COleDateTime* a, _SYSTEMTIME* systimeSrc)
    {
        return bui(systimeSrc, (double*)a);
    }

    internal static BOOL bul(ATL.COleDateTime* a, int nYear, int nMonth, int nDay)
    {
        return buk(a, nYear, nMonth, nDay, 0, 0, 0);
    }

    internal static ATL.COleDateTime* bug(ATL.COleDateTime* a)
    {
        a->m_dt = 0;
        a->m_status = ATL.COleDateTime.DateTimeStatus.valid;
        return a;
    }

    internal static void bun(COleCurrency* a, COleCurrency.CurrencyStatus status)
    {
        a->m_status = status;
    }

    internal static double bup(ATL.COleDateTime* a)
    {
        return a->m_dt;
    }

    internal static COleVariant* bum(COleVariant* a, ATL.COleDateTime* timeSrc)
    {
        // vt must match the union member written below. 7 is VT_DATE, paired with date.
        a->vt = 7;
        a->date = bup(timeSrc);
        return a;
    }

	internal static ATL.COleDateTime* bug(ATL.COleDateTime* a, double dtSrc)
	{
	    a->m_dt = dtSrc;
		a->m_status = ATL.COleDateTime.DateTimeStatus.valid;
		return a;
	}

	internal static COleVariant* bum(COleVariant* a, double dblSrc)
	{
	    // VT_R8 matches dblVal.
	    a->vt = 5;
	    a->dblVal = dblSrc;
		return a;
	}

	internal static COleVariant* bum(COleVariant* a, float fltSrc)
	{
	    // VT_R4 matches fltVal.
	    a->vt = 4;
	    a->fltVal = fltSrc;
		return a;
	}

	internal static COleVariant* bum(COleVariant* a, byte nSrc)
	{
	    // VT_UI1 matches bVal.
	    a->vt = 17;
	    a->bVal = nSrc;
		return a;
	}

	internal static void buq(COleVariant* a)
	{
		// VariantClear releases whatever the variant owns, so vt must still describe the stored
		// value when this runs.
		VariantClear((tagVARIANT*)a);
	}

	internal static COleVariant* bum(COleVariant* a)
	{
		AfxVariantInit((tagVARIANT*)a);
		return a;
	}

	internal static char** bur(ATL.CComBSTR* a) { return &a->m_str; }

	internal static ATL.CComBSTR* bus(ATL.CComBSTR* a)
	{
	    a->m_str = null;
		return a;
	}

	internal static UINT FormatMessage(UINT dwFlags, void* lpSource, UINT dwMessageId, UINT dwLanguageId, char* lpBuffer, UINT nSize, sbyte** Arguments)
	{
		return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
	}

	internal static ATL.er* but(CStringArray* a, int nIndex)
	{
		// Both negative indices and indices at or past m_nSize throw, so the returned pointer is
		// always inside m_pData.
		if ((nIndex >= a->m_nSize) || (nIndex < 0))
			AfxThrowInvalidArgException();
		return a->m_pData + nIndex;
	}

	internal static ATL.er* buu(CStringArray* a, int nIndex) => but(a, nIndex);

	internal static int buv(CStringArray* a) => a->m_nSize;

	internal static char* wmemset(char* _S, [MarshalAs(UnmanagedType.U2)] char _C, UINT _N)
	{
		// Writes exactly _N chars. _N of 0 writes nothing and returns _S.
		for (char* _Su = _S; 0 < _N; ++_Su, --_N)
			*_Su = _C;
		return _S;
	}

	internal static int wmemcmp(char* _S1, char* _S2, UINT _N)
	{
		// Chars compare as unsigned 16-bit values. The first difference decides -1 or +1, and _N
		// of 0 gives 0.
		for (; 0 < _N; ++_S1, ++_S2, --_N)
			if (*(ushort*)_S1 != *(ushort*)_S2)
				return *(ushort*)_S1 < *(ushort*)_S2 ? -1 : +1;
		return 0;
	}
	internal static char* buw(ATL.CComBSTR* a) { return a->m_str; }
	internal static void bux(ATL.CComBSTR* a) => SysFreeString(a->m_str);

	internal static void buy(int hr)
	{
		// E_OUTOFMEMORY maps to the MFC memory exception. Every other HRESULT is thrown as an OLE
		// exception.
		if (hr == unchecked((int)0x8007000EL))
			AfxThrowMemoryException();
		else
			AfxThrowOleException(hr);
	}

	internal static void bvj(ATL.op* a) => bwj((ATL.ot*)a);
    internal static void bvk(ATL.oq* a) => bwo((ATL.ov*)a);
    internal static void bvl(ATL.os* a) => bwt((ATL.ox*)a);


    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bvm(CCsSystemProperty* a)
    {
        // The map at byte offset 4 holds the entries. This is true as soon as it has any.
        return (bxc((oz*)((nint)a + 4)) > 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bvo(CCsSystemProperty* a, char* lpszCanonicalName)
    {
        return (bvt(a, lpszCanonicalName) != null);
    }

    internal static PROPDESC_DISPLAYTYPE bvq(CCsSystemProperty* a, char* lpszCanonicalName)
    {
        return bvy(a, bvt(a, lpszCanonicalName));
    }

    internal static PROPDESC_DISPLAYTYPE bwf(CCsSystemPropertyXP* a, char* lpszCanonicalName)
    {
        return bvq((CCsSystemProperty*)a, lpszCanonicalName);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bwg(CCsSystemPropertyXP* a, char* lpszCanonicalName)
    {
        bool bNumeric;
        if (bvr((CCsSystemProperty*)a, lpszCanonicalName))
            bNumeric = true;
        else
        {
            // A positive count counts as numeric only up to 11. Zero or less falls through to
            // false.
            int count = bwh(a, lpszCanonicalName);
            if (count > 0)
                return count <= 11;
            bNumeric = false;
        }
        return bNumeric;
    }

    internal static ATL.op* bwi(ATL.op* a)
    {
        bwy((ATL.ot*)a);
        return a;
    }
    
    internal static ATL.ou* bwk(ATL.ot* a) => a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bwl(ATL.ot* a) => a->m_pObject == null;

    internal static ATL.oq* bwn(ATL.oq* a)
    {
        bwz((ATL.ov*)a);
        return a;
    }

    internal static IPropertyDescriptionList** bwp(ATL.ov* a) => (IPropertyDescriptionList**)a;

    internal static ATL.ow* bwq(ATL.ov* a) => a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bwr(ATL.ov* a) => a->m_pObject == null;


    internal static ATL.os* bws(ATL.os* a)
    {
        bxa((ATL.ox*)a);
        return a;
    }

    internal static IPropertyDescription* bwu(ATL.ox* a) => a->m_pObject;

    internal static IPropertyDescription** bwv(ATL.ox* a) => (IPropertyDescription**)a;

    internal static ATL.oy* bww(ATL.ox* a) => (ATL.oy*)a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bwx(ATL.ox* a) => a->m_pObject == null;
	
	internal static ATL.ot* bwy(ATL.ot* a)
	{
	    a->m_pObject = null;
		return a;
	}

	internal static ATL.ov* bwz(ATL.ov* a)
	{
	    a->m_pObject = null;
		return a;
	}

	internal static ATL.ox* bxa(ATL.ox* a)
	{
	    a->m_pObject = null;
		return a;
	}

    internal static int bxc(oz* a) => a->m_nCount;

    internal static void bxe(oz* a, char* key, IPropertyDescription* newValue)
    {
	    bxp(bxs(a, key), newValue);
    }
    
    /// <summary>
    /// The value is a start-position marker, not a real address: any non-null value means there are
    /// entries, and null means the map is empty. Never dereference it.
    /// </summary>
    internal static __POSITION* bxg(oz* a) => a->m_nCount != 0 ? (__POSITION*)(-1) : null;

    internal static void** bxk(IPropertyDescriptionList** pp) => (void**)pp;

    internal static void** bxl(IPropertyDescription** pp) => (void**)pp;
    
    internal static void bxn(oz.CAssoc* pAssocRet)
    {
        bxo((oz.CPair*)pAssocRet);
    }

    internal static IPropertyDescription* bxp(ATL.os* a, IPropertyDescription* lp)
    {
        // When the same pointer is already held, bdw is skipped and the current pointer is
        // returned unchanged.
        return bxq((ATL.ox*)a, lp) ? (IPropertyDescription*)bdw((IUnknown**)a, (IUnknown*)lp) : bwu((ATL.ox*)a);
    }

    internal static IPropertyDescription* bxp(ATL.os* a, ATL.os* lp)
    {
        return bxq((ATL.ox*)a, bwu((ATL.ox*)lp)) ? (IPropertyDescription*)bdw((IUnknown**)a, (IUnknown*)bwu((ATL.ox*)lp)) : bwu((ATL.ox*)a);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bxq(ATL.ox* a, IPropertyDescription* pT)
    {
        return !bxr(a, pT);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bxr(ATL.ox* a, IPropertyDescription* pT)
    {
        return bwu(a) == pT;
    }

    internal static void bxu(CArchive* ar, ATL.os* pElements, int nCount)
    {
	    // A null buffer is accepted only for a count of 0, in which case neither loop runs.
	    if (nCount != 0 && pElements == null)
		    AfxThrowInvalidArgException();

	    // default is bitwise read/write
	    if (byf(ar) != 0)
	    {
		    // Write data in chunks of at most INT_MAX / 4 elements.
		    const UINT nMaxBlock = int.MaxValue / 4;

		    for (UINT nWritten = (UINT)nCount; nWritten > 0; )
		    {
			    // Chunks of 536,870,911 elements keep nWriteThisTime * 4 within int for the (int)
			    // cast below. Example: 600,000,000 elements are written as 536,870,911 and then
			    // 63,129,089.
			    UINT nWriteThisTime = (nWritten < nMaxBlock) ? nWritten : nMaxBlock;

			    cjx(ar, (void*)pElements, nWriteThisTime * 4);

			    nWritten -= nWriteThisTime;
			    pElements = (ATL.os*)((nint)pElements + (int)(nWriteThisTime * 4));
		    }
	    }
	    else
	    {
		    // Read data in chunks of at most INT_MAX / 4 elements.
		    const UINT nMaxBlock = int.MaxValue / 4;

		    for (UINT nRead = (UINT)nCount; nRead > 0; )
		    {
			    UINT nReadThisTime = (nRead < nMaxBlock) ? nRead : nMaxBlock;
			    byd(ar, (void*)pElements, nReadThisTime * 4);

			    nRead -= nReadThisTime;
			    pElements = (ATL.os*)((nint)pElements + (int)(nReadThisTime * 4));
		    }
	    }
    }

    internal static void bxv(oz* a, UINT hashSize, BOOL bAllocNow)
    {
        // The old table is freed before sizing so that a reinit never leaks it.
        if (a->m_pHashTable != null)
	    {
            cig(a->m_pHashTable);
            a->m_pHashTable = null;
	    }

	    if (bAllocNow != 0)
	    {
            oz.CAssoc** result;
		    // Saturates instead of wrapping: a table of up to uint.MaxValue bytes of bucket
		    // pointers is asked for as it is, and anything larger asks for uint.MaxValue bytes so
		    // it never gets a small buffer.
		    UINT num = hashSize <= uint.MaxValue / (UINT)sizeof(oz.CAssoc*) ? hashSize * (UINT)sizeof(oz.CAssoc*) : uint.MaxValue;
            result = (oz.CAssoc**)cjv(num);
            a->m_pHashTable = result;

		    if (a->m_pHashTable == null)
			    AfxThrowInvalidArgException();

		    // Every bucket starts out null, meaning empty.
		    memset(a->m_pHashTable, 0, hashSize * (UINT)sizeof(oz.CAssoc*));
	    }

	    // The size is recorded even when bAllocNow is 0 and m_pHashTable stays null.
	    a->m_nHashTableSize = (int)hashSize;
    }

    internal static int bxx(ATL.er* pElement1, char** pElement2)
    {
	    if (pElement1 == null || pElement2 == null)
		    AfxThrowInvalidArgException();

	    // Throws on either null and otherwise maps bhl's result to 1 or 0.
	    return bhl(pElement1, *pElement2) ? 1 : 0;
    }

    internal static oz.CAssoc* bxy(oz.CAssoc* pRetValue, char* key)
    {
        bxz((oz.CPair*)pRetValue, key);
	    return pRetValue;
    }

    internal static void bya(CObject* a, CDumpContext* dc)
    {
    }

    internal static void byb(CObject* a)
    {
    }

    internal static void* byc(CPlex* a) => &a->data;

    internal static void byd(CArchive* ar, void* lpBuf, UINT nCount)
    {
        // Any short read throws, so the caller never gets a partly filled buffer back without an
        // exception.
        UINT num = cjw(ar, lpBuf, nCount);
        if (num != nCount)
        {
            AfxThrowArchiveException(3, 0);
        }
    }

    internal static void bye(void* p)
    {
        delete(p);
    }

    internal static int byf(CArchive* a) => (a->m_nMode & 1) == 0 ? 1 : 0;

    internal static void byg(CObject* a, CArchive* ar)
    {
    }

    internal static void byh(CObject* pOb)
    {
    }

    internal static CObject* byi(CObject* a) => a;

    internal static int byj(CStringArray* a, char* newElement)
    {
        // Appends at the current end and returns the new element's index.
        int nIndex = a->m_nSize;
        ckd(a, nIndex, newElement);
        return nIndex;
    }

    internal static PROPDESC_TYPE_FLAGS byk(PROPDESC_TYPE_FLAGS a, PROPDESC_TYPE_FLAGS b)
    {
        return (PROPDESC_TYPE_FLAGS)((uint)a & (uint)b);
    }

    internal static PROPDESC_VIEW_FLAGS byk(PROPDESC_VIEW_FLAGS a, PROPDESC_VIEW_FLAGS b)
    {
        return (PROPDESC_VIEW_FLAGS)((uint)a & (uint)b);
    }

    internal static int byj(CStringArray* a, ATL.er* newElement)
    {
        int nIndex = a->m_nSize;
        ckd(a, nIndex, newElement);
        return nIndex;
    }

    internal static void byn(ATL.ph* a)
    {
        bys((ATL.pm*)a);
    }

    internal static void byo(ATL.pi* a)
    {
        byx((ATL.po*)a);
    }

    internal static void byp(ATL.pj* a)
    {
        bzc((ATL.pr*)a);
    }

    internal static void byq(ATL.pk* a)
    {
        bzh((ATL.pt*)a);
    }

    internal static ATL.ph* byr(ATL.ph* a)
    {
        bzl((ATL.pm*)a);
        return a;
    }

    internal static IStorage** byt(ATL.pm* a) => (IStorage**)a;

    internal static ATL.pn* byu(ATL.pm* a) => a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool byv(ATL.pm* a) => a->m_pObject == null;

    internal static ATL.pi* byw(ATL.pi* a)
    {
        bzm((ATL.po*)a);
        return a;
    }

    internal static IPropertySetStorage** byy(ATL.po* a) => (IPropertySetStorage**)a;

    internal static ATL.pq* byz(ATL.po* a) => a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bza(ATL.po* a) => a->m_pObject == null;

    internal static ATL.pj* bzb(ATL.pj* a)
    {
        bzn((ATL.pr*)a);
        return a;
    }

    internal static IPropertyStorage** bzd(ATL.pr* a) => (IPropertyStorage**)a;

    internal static ATL.ps* bze(ATL.pr* a) => a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bzf(ATL.pr* a) => a->m_pObject == null;

    internal static ATL.pk* bzg(ATL.pk* a)
    {
        bzo((ATL.pt*)a);
        return a;
    }

    internal static IEnumSTATPROPSTG** bzj(ATL.pt* a) => (IEnumSTATPROPSTG**)(&a->m_pObject);

    internal static IEnumSTATPROPSTG* bzi(ATL.pt* a) => a->m_pObject;

    internal static ATL.pu* bzk(ATL.pt* a) => (ATL.pu*)a->m_pObject;

    internal static ATL.pm* bzl(ATL.pm* a)
    {
	    a->m_pObject = null;
	    return a;
    }

    internal static ATL.po* bzm(ATL.po* a)
    {
	    a->m_pObject = null;
	    return a;
    }

    internal static ATL.pr* bzn(ATL.pr* a)
    {
	    a->m_pObject = null;
	    return a;
    }

    internal static ATL.pt* bzo(ATL.pt* a)
    {
	    a->m_pObject = null;
	    return a;
    }

    internal static IAtlStringMgr* bzp() => AfxGetStringManager();

    internal static COleDateTime.DateTimeStatus bzr(ATL.COleDateTime* a)
    {
        return a->m_status;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bzs(ATL.COleDateTime* a, _SYSTEMTIME* sysTime)
    {
        // Only a valid date is converted. Any other status returns false without touching sysTime.
        return (bzr(a) == COleDateTime.DateTimeStatus.valid) && VariantTimeToSystemTime(a->m_dt, sysTime) != 0;
    }

    internal static void bzz(CLicense* a)
    {
        // With no module loaded there is nothing to release, so a second call is a no-op.
        if (a->hInst == null)
            return;
        
        FreeLibrary(a->hInst);
        // The handle and every pointer are cleared together so that none outlives the freed
        // library and the early return above holds next time.
        a->hInst = null;
        a->pLicMgrAdmin = null;
        a->pLicMgrCmn = null;
        a->pLicInfo = null;
        a->pEnumKeyInfo = null;
        a->pEnumRegKeyInfo = null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool cao(CLicenseSrhMgr* a)
    {
        // This is true when any one of the four fields is nonzero.
        if (a->field12 == 0 && a->field13 == 0 && a->field14 == 0 && a->field15 == 0)
            return false;
        else
            return true;
    }

    internal static std.cy* car(std.cy* a, std.cy* _Right)
    {
        return bif(a, cau(_Right));
    }

    internal static std.cy* clh(std.cy* a, std.cy* b)
    {
        return cli(a, b);
    }

    internal static std.hw* cas(std.cy* a, std.hw* _Dest)
    {
        // The std.hw member at byte offset 0x18 is copied into _Dest, which is also the return
        // value.
        bcu(_Dest, (std.hw*)((nint)a + (nint)0x18));
        return _Dest;
    }

    internal static std.cy* cli(std.cy* a, std.cy* _Right)
    {
        return bif(a, _Right, 0u, akk);
    }

    internal static std.hw* cat(std.hw* _Arg)
    {
        std.hw* result = _Arg;
        return result;
    }

    internal static std.cy* cau(std.cy* _Arg)
    {
        std.cy* result = _Arg;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool cav(std.hw* _Left, std.hw* a)
    {
        return !caw(_Left, a);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool caw(std.hw* a, std.hw* b)
    {
        return true;
    }

    internal static void cbc(CLicenseKC* a)
    {
        if (a->hInst == null)
            return;

        FreeLibrary(a->hInst);
        a->hInst = null;
    }

    internal static int cbk(CComCriticalSection* a)
    {
        // This always reports 0. The section must not be used after this call.
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
        return 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static ATL.qe* cbl(ATL.qe* a, ATL.qe* lp)
    {
        cdo((ATL.se*)a, *(int*)lp);
        return a;
    }
}
