/*
 * Static helpers that work on raw pointers to native-layout objects. Each takes the object as its
 * first pointer argument, and its Construct overloads return that same pointer so calls can be
 * chained. The std helpers grow vector capacity, copy or move 2-byte chars into uninitialized
 * storage with memmove, and rotate char ranges. Several of them take an extra tag or null pointer
 * whose only job is to pick an overload. The MFC/ATL wrappers fill COleDateTime, COleVariant,
 * CComBSTR and CComPtr fields, manage a CMap hash table and a CStringArray, and move raw element
 * bytes through a CArchive. Each Construct is expected to run before the matching Destruct or
 * accessor.
 */
using System;
using System.Runtime.InteropServices;
using ATL;
using BOOL = System.Int32;
using UINT = System.UInt32;

internal unsafe partial class Module1
{
    /// <summary>
    /// Returns the allocator's max_size, the ceiling that _Grow_to tests before it adds half the
    /// current capacity.
    /// </summary>
    internal static uint max_size(std.vector* a)
    {
        // The std.allocator member at byte offset 12 of std.vector is the argument here; _Umove,
        // _Ucopy and _Ucopy_const pass the same address to their copy helpers.
        return max_size((std.allocator*)((nint)a + 12));
    }

    /// <summary>
    /// Computes the capacity to reallocate to when _Count elements are needed. It reads the
    /// capacity and max_size but changes nothing in the vector.
    /// </summary>
    internal static uint _Grow_to(std.vector* a, uint _Count)
    {
        uint _Ncap = capacity(a);
        // did the required capacity wraparound?
        _Ncap = max_size(a) - _Ncap / 2 < _Ncap ? 0 : _Ncap + _Ncap / 2;
        // If adding half the capacity would pass the max_size limit, the line above leaves _Ncap
        // at 0, so the result falls back to exactly _Count. Example: capacity 10 gives 15, and a
        // request for 20 then gives 20.
        if (_Ncap < _Count)
            _Ncap = _Count; // grow by 50% or at least to _Count

        return _Ncap;
    }

    /// <summary>
    /// The body is empty, so no per-element work is done on the char range.
    /// </summary>
    internal static void _Destroy(std.vector* a, char* _First, char* _Last)
    {
    }

    /// <summary>
    /// Moves [_First, _Last) into raw storage at _Ptr and returns one past the last char written.
    /// The path is _Uninitialized_move, then _Uninit_move, which does the memmove.
    /// </summary>
    internal static char* _Umove(std.vector* a, char* _First, char* _Last, char* _Ptr)
    {
        return _Uninitialized_move(_First, _Last, _Ptr, (std.allocator*)((nint)a + 12));
    }

    /// <summary>
    /// Uses the same allocator address as the char* _Ucopy overload, but the source range is given
    /// as string iterators.
    /// </summary>
    internal static char* _Ucopy(std.vector* a, std._String_iterator _First, std._String_iterator _Last, char* _Ptr)
    {
        return _Uninitialized_copy(_First, _Last, _Ptr, (std.allocator*)((nint)a + 12));
    }

    internal static char* _Uninitialized_move(char* _First, char* _Last,
        char* _Dest, std.allocator* _Al)
    {
        // The tag and the null value from _Val_type carry no data. Only their types matter,
        // because they choose the _Uninit_move overload.
        std._Scalar_ptr_iterator_tag _Tag = _Ptr_cat(_First, _Dest);
        return _Uninit_move(_First, _Last, _Dest, _Al,
            _Val_type(_First), _Tag);
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static char* bsv(char* _Src)
    {
        return _Src;
    }

    internal static void _Rotate(char* _First, char* _Mid, char* _Last,
        std.random_access_iterator_tag _Data_cat)
    {
        // _Dist_type and _Val_type both return null, so the two extra arguments only select the
        // five-argument _Rotate overload.
        _Rotate(_First, _Mid, _Last,
            _Dist_type(_First),
            _Val_type(_First));
    }

    /// <summary>
    /// Gives the distance between two string iterators as a count of 2-byte elements, with left
    /// minus _Right taken as positive.
    /// </summary>
    internal static int Difference(std._String_const_iterator* left, std._String_const_iterator* _Right)
    {
        _Compat(left, _Right);
        // Each iterator's first int is read and subtracted, which gives a byte difference.
        // Example: 0x1008 minus 0x1000 is 8 bytes, and the shift below turns that into 4 elements.
        int _Ans = *(int*)left - *(int*)_Right;
        return (_Ans >> 1); // Bytewise to elementsize..
    }

    internal static char* _Val_type(char* _Ptr)
    {
        // Returns null; callers use only its type.
        return null;
    }

    internal static char* _Uninit_move(char* _First, char* _Last,
        char* _Dest, std.allocator* _Al, char* _Al_val, std._Scalar_ptr_iterator_tag _Tag)
    {
        // Pointer subtraction on char* already counts chars, so the byte count passed to memmove
        // is twice this value.
        UINT _Num = (UINT)(_Last - _First);
        // The return value is _Dest advanced by the bytes copied. Example: 3 chars copy 6 bytes,
        // and the result points 3 chars past _Dest.
        return (char*)((nint)memmove(_Dest, _First, _Num * 2) + _Num * 2);
    }

    internal static std._Nonscalar_ptr_iterator_tag _Ptr_cat(std._String_iterator* a, char** b)
    {
        // Returns an empty tag value; callers use only its type.
        return default;
    }

    internal static int* _Dist_type(char* a)
    {
        // Returns null; callers use only its type.
        return null;
    }

    /// <summary>
    /// Rotates [_First, _Last) in place so that _Mid becomes the first element. It does this by
    /// swapping along cycles whose positions lie _Shift apart, modulo the range length.
    /// </summary>
    internal static void _Rotate(char* _First, char* _Mid, char* _Last,
        int* _Off, char* _First_arg)
    {
        int _Shift = (int)(_Mid - _First);
        int _Count = (int)(_Last - _First);
        // This is Euclid's algorithm. It leaves the greatest common divisor of the length and
        // _Shift in _Count, and that is the number of cycles. Example: length 6 and shift 4 give
        // 6%4=2, then 4%2=0, so _Count ends at 2.
        for (int _Factor = _Shift; _Factor != 0; )
        {
            int _Tmp = _Count % _Factor;
            _Count = _Factor;
            _Factor = _Tmp;
        }

        // When the divisor equals the length, which happens when _Mid is _First or _Last, the
        // range already has its final order and nothing is swapped.
        if (_Count < _Last - _First)
        {
            for (; 0 < _Count; --_Count)
            {
                // Cycle starts go from _First+_Count down to _First+1. Together these cover every
                // residue modulo the divisor.
                char* _Hole = _First + _Count;
                char* _Next = _Hole;
                char* _Next1 = _Next + _Shift == _Last ? _First : _Next + _Shift;
                while (true)
                {
                    iter_swap(_Next, _Next1);
                    _Next = _Next1;
                    // A step of _Shift that would reach or pass _Last wraps around to the front.
                    // Example: length 6, shift 4, _Next1 at index 3: only 3 remain, so the next
                    // index is 0+(4-3)=1, which equals (3+4) mod 6.
                    _Next1 = _Shift < _Last - _Next1
                        ? _Next1 + _Shift
                        : _First + (_Shift - (_Last - _Next1));
                    // The cycle ends when the walk comes back to its starting position.
                    if (_Next1 == _Hole)
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Adds the char count of [_First, _Last) to *_Off. It accumulates and does not reset, so the
    /// caller must zero *_Off first to get a plain distance.
    /// </summary>
    internal static void _Distance2(char* _First, char* _Last, int* _Off,
        std.random_access_iterator_tag _Wrap)
    {
        *_Off = *_Off + (int)(_Last - _First);
    }

    /// <summary>
    /// Moves the pointer stored at _Where forward by _Off chars. The stored value is read as an int
    /// and grows by twice _Off bytes. Example: _Off 3 adds 6 bytes.
    /// </summary>
    internal static void _Advance(char** _Where, int _Off,
        std.random_access_iterator_tag _Wrap)
    {
        *(int*)_Where = *(int*)_Where + _Off * 2;
    }

    internal static std._String_iterator* Increment(std._String_iterator* a)
    {
        // The same memory is advanced through the const-iterator overload, then returned as the
        // mutable type.
        Increment((std._String_const_iterator*)a);
        return a;
    }

    internal static void _Cons_val(std.allocator* _Alval, char* _Pdest, char* _Src)
    {
        // forward returns _Src unchanged, so construct receives the source pointer as given.
        construct(_Alval, _Pdest, forward(_Src));
    }

    internal static void _Dest_val(std.allocator* _Alval, char* _Pdest)
    {
        // destroy ignores the allocator and hands _Pdest on to _Destroy.
        destroy(_Alval, _Pdest);
    }

    internal static void iter_swap(char* _Left, char* _Right)
    {
        swap(_Left, _Right);
    }

    /// <summary>
    /// Copies a const char range into raw storage at _Ptr and returns the end of the written range.
    /// The allocator address is the same one used by _Umove and _Ucopy.
    /// </summary>
    internal static char* _Ucopy_const(std.vector* a, char* _First, char* _Last, char* _Ptr)
    {
        return _Uninitialized_copy_const(_First, _Last, _Ptr, (std.allocator*)((nint)a + 12));
    }

    internal static char* _Ucopy(std.vector* a, char* _First, char* _Last, char* _Ptr)
    {
        return _Uninitialized_copy(_First, _Last, _Ptr, (std.allocator*)((nint)a + 12));
    }

    /// <summary>
    /// The allocator argument is not used.
    /// </summary>
    internal static void destroy(std.allocator* pVoid, char* _Ptr)
    {
        _Destroy(_Ptr);
    }

    internal static char* forward(char* _Arg)
    {
        // Returns its argument unchanged; the move/forward wrappers here rely on this.
        return _Arg;
    }

    /// <summary>
    /// Same accumulation as _Distance2, but the uint target is read and written as an int.
    /// </summary>
    internal static void btz(char* _First, char* _Last, uint* _Off,
        std.random_access_iterator_tag _Wrap)
    {
        *(int*)_Off = *(int*)_Off + (int)(_Last - _First);
    }

    internal static char* _Uninitialized_copy_const(char* _First, char* _Last,
        char* _Dest, std.allocator* _Al)
    {
        // _Ptr_cat_const returns an empty tag, so this call always reaches the tagged
        // _Uninit_copy_const.
        return _Uninit_copy_const(_First, _Last, _Dest, _Al,
            _Ptr_cat_const(_First, _Dest));
    }

    /// <summary>
    /// Same accumulation as btz: the char count of the range is added to *_Off, and nothing is
    /// reset.
    /// </summary>
    internal static void bub(char* _First, char* _Last, uint* _Off,
        std.random_access_iterator_tag _Cat)
    {
        *(int*)_Off = *(int*)_Off + (int)(_Last - _First);
    }

    internal static char* _Uninitialized_copy(char* _First, char* _Last,
        char* _Dest, std.allocator* _Al)
    {
        // The tag returned by _Ptr_cat only picks the _Uninit_copy overload to call.
        return _Uninit_copy(_First, _Last, _Dest, _Al,
               _Ptr_cat(_First, _Dest));
    }

    internal static char* bud(char* _Iter)
    {
        // Returns its argument unchanged.
        return _Iter;
    }

    internal static std._Scalar_ptr_iterator_tag _Ptr_cat_const(char* a, char* b)
    {
        // Returns an empty tag value; callers use only its type.
        return default;
    }

    internal static char* _Uninit_copy_const(char* _First, char* _Last,
        char* _Dest, std.allocator* _Al, std._Scalar_ptr_iterator_tag _Tag)
    {
        // Same as _Uninit_move: the byte count is twice the char count, and the return value is
        // the end of the destination.
        UINT _Num = (UINT)(_Last - _First);
        return (char*)((nint)memmove(_Dest, _First, _Num * 2) + _Num * 2);
    }

    internal static char* _Uninit_copy(char* _First, char* _Last,
        char* _Dest, std.allocator* _Al, std._Scalar_ptr_iterator_tag _Tag)
    {
        // The body matches _Uninit_move: twice the char count in bytes is copied, and the end of
        // the destination is returned. The allocator and tag are not read.
        UINT _Num = (UINT)(_Last - _First);
        return (char*)((nint)memmove(_Dest, _First, _Num * 2) + _Num * 2);
    }

    /// <summary>
    /// This two-argument overload does nothing, so memory handed to it is not freed here.
    /// </summary>
    internal static void delete(void* p, void* v)
    {
    }

    /// <summary>
    /// The size n is ignored, and the caller's buffer v is returned as the object's address.
    /// </summary>
    internal static void* @new(UINT n, void* v) => v;

    internal static ATL.COleDateTime* Construct(ATL.COleDateTime* a, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
    {
        // SetDateTime sets the value, and a is returned so the call can be used in an expression.
        // SetDateTime's own result is dropped.
        SetDateTime(a, nYear, nMonth, nDay, nHour, nMin, nSec);
        return a;
    }

    internal static BOOL SetTime(ATL.COleDateTime* a, int nHour, int nMin, int nSec)
    {
        // 30 December 1899 is day zero of the OLE Automation DATE scale, so the stored value
        // carries only the time of day.
        return SetDateTime(a, 1899, 12, 30, nHour, nMin, nSec);
    }

    internal static BOOL Assign(ATL.COleDateTime* a, _SYSTEMTIME* systimeSrc)
    {
        // The conversion writes into the first eight bytes of a, where m_dt is read. m_status is
        // left as it was.
        return AtlConvertSystemTimeToVariantTime(systimeSrc, (double*)a);
    }

    internal static BOOL SetDate(ATL.COleDateTime* a, int nYear, int nMonth, int nDay)
    {
        // The time part is fixed at midnight.
        return SetDateTime(a, nYear, nMonth, nDay, 0, 0, 0);
    }

    internal static ATL.COleDateTime* Construct(ATL.COleDateTime* a)
    {
        // A zero DATE together with a valid status is the starting state. GetAsSystemTime accepts
        // it.
        a->m_dt = 0;
        a->m_status = ATL.COleDateTime.DateTimeStatus.valid;
        return a;
    }

    internal static void SetStatus(COleCurrency* a, COleCurrency.CurrencyStatus status)
    {
        a->m_status = status;
    }

    internal static double GetDATE(ATL.COleDateTime* a)
    {
        return a->m_dt;
    }

    internal static COleVariant* Construct(COleVariant* a, ATL.COleDateTime* timeSrc)
    {
        // VARTYPE 7 marks the date member as the live one, and the DATE value is copied into it
        // without change.
        a->vt = 7;
        a->date = GetDATE(timeSrc);
        return a;
    }

	internal static ATL.COleDateTime* Construct(ATL.COleDateTime* a, double dtSrc)
	{
	    // Stores the value as given and marks it valid. No range check is made.
	    a->m_dt = dtSrc;
		a->m_status = ATL.COleDateTime.DateTimeStatus.valid;
		return a;
	}

	internal static COleVariant* Construct(COleVariant* a, double dblSrc)
	{
	    // Tag 5 goes with the dblVal member.
	    a->vt = 5;
	    a->dblVal = dblSrc;
		return a;
	}

	internal static COleVariant* Construct(COleVariant* a, float fltSrc)
	{
	    // Tag 4 goes with the fltVal member.
	    a->vt = 4;
	    a->fltVal = fltSrc;
		return a;
	}

	internal static COleVariant* Construct(COleVariant* a, byte nSrc)
	{
	    // Tag 17 goes with the bVal member.
	    a->vt = 17;
	    a->bVal = nSrc;
		return a;
	}

	internal static void Destruct(COleVariant* a)
	{
		// VariantClear frees whatever the tagged member owns, so Destruct must run only on a
		// variant built by one of the Construct overloads.
		VariantClear((tagVARIANT*)a);
	}

	internal static COleVariant* Construct(COleVariant* a)
	{
		// The variant is initialised through AfxVariantInit, not by setting fields directly as the
		// typed overloads do.
		AfxVariantInit((tagVARIANT*)a);
		return a;
	}

	/// <summary>
	/// Hands out the address of the string field so a callee can write a new string into it.
	/// </summary>
	internal static char** AddressOf(ATL.CComBSTR* a) { return &a->m_str; }

	internal static ATL.CComBSTR* Construct(ATL.CComBSTR* a)
	{
	    // A null m_str is the empty state that Destruct later passes to SysFreeString.
	    a->m_str = null;
		return a;
	}

	internal static UINT FormatMessage(UINT dwFlags, void* lpSource, UINT dwMessageId, UINT dwLanguageId, char* lpBuffer, UINT nSize, sbyte** Arguments)
	{
		// Forwards every argument unchanged to the wide-character API.
		return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
	}

	internal static ATL.CString* ElementAt(CStringArray* a, int nIndex)
	{
		// Valid indexes run from 0 to m_nSize-1; anything else throws. Example: with a size of 3,
		// index 3 or -1 throws, and 2 returns the third element.
		if ((nIndex >= a->m_nSize) || (nIndex < 0))
			AfxThrowInvalidArgException();
		return a->m_pData + nIndex;
	}

	/// <summary>
	/// Has the same bounds check as ElementAt, because it simply calls it.
	/// </summary>
	internal static ATL.CString* GetAt(CStringArray* a, int nIndex) => ElementAt(a, nIndex);

	internal static int GetSize(CStringArray* a) => a->m_nSize;

	internal static char* wmemset(char* _S, [MarshalAs(UnmanagedType.U2)] char _C, UINT _N)
	{
		// Writes _N copies of _C and returns the start of the buffer. When _N is 0, nothing is
		// written.
		for (char* _Su = _S; 0 < _N; ++_Su, --_N)
			*_Su = _C;
		return _S;
	}

	internal static int wmemcmp(char* _S1, char* _S2, UINT _N)
	{
		// Compares chars as unsigned 16-bit values and returns -1 or +1 at the first difference.
		// It returns 0 when the ranges match or _N is 0.
		for (; 0 < _N; ++_S1, ++_S2, --_N)
			if (*(ushort*)_S1 != *(ushort*)_S2)
				return *(ushort*)_S1 < *(ushort*)_S2 ? -1 : +1;
		return 0;
	}
	internal static char* GetBSTR(ATL.CComBSTR* a) { return a->m_str; }
	/// <summary>
	/// Frees the held string. m_str itself is not cleared.
	/// </summary>
	internal static void Destruct(ATL.CComBSTR* a) => SysFreeString(a->m_str);

	internal static void AtlThrow(int hr)
	{
		// This one HRESULT goes to AfxThrowMemoryException, and every other code goes to
		// AfxThrowOleException.
		if (hr == unchecked((int)0x8007000EL))
			AfxThrowMemoryException();
		else
			AfxThrowOleException(hr);
	}

	/// <summary>
	/// Each of the three Destruct overloads casts to its CComPtrBase and lets the base overload do
	/// the cleanup.
	/// </summary>
	internal static void Destruct(ATL.CComPtr<IUnknown>* a) => Destruct((ATL.CComPtrBase<IUnknown>*)a);
    internal static void Destruct(ATL.CComPtr<IPropertyDescriptionList>* a) => Destruct((ATL.CComPtrBase<IPropertyDescriptionList>*)a);
    internal static void Destruct(ATL.CComPtr<IPropertyDescription>* a) => Destruct((ATL.CComPtrBase<IPropertyDescription>*)a);


    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasAnyProperty(CCsSystemProperty* a)
    {
        // The CMap that holds the descriptions starts at byte offset 4 in the object. The object
        // has a property when that map's count is above zero.
        return (GetCount((CMap*)((nint)a + 4)) > 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasProperty(CCsSystemProperty* a, char* lpszCanonicalName)
    {
        // A property exists exactly when GetDescription finds a non-null description for the
        // canonical name.
        return (GetDescription(a, lpszCanonicalName) != null);
    }

    internal static PROPDESC_DISPLAYTYPE GetDisplayType(CCsSystemProperty* a, char* lpszCanonicalName)
    {
        // Looks up the description first and passes it, even when it is null, to the overload that
        // takes a description.
        return GetDisplayType(a, GetDescription(a, lpszCanonicalName));
    }

    internal static PROPDESC_DISPLAYTYPE GetDisplayType(CCsSystemPropertyXP* a, char* lpszCanonicalName)
    {
        // The XP variant reuses the base lookup by casting its pointer.
        return GetDisplayType((CCsSystemProperty*)a, lpszCanonicalName);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNumeric(CCsSystemPropertyXP* a, char* lpszCanonicalName)
    {
        bool bNumeric;
        // The base test is tried first. GetPropertyType is only consulted when the base test says
        // no.
        if (IsNumeric((CCsSystemProperty*)a, lpszCanonicalName))
            bNumeric = true;
        else
        {
            // A positive variant type counts as numeric only up to 11. Zero or less falls through
            // to false.
            int vt = GetPropertyType(a, lpszCanonicalName);
            if (vt > 0)
                return vt <= 11;
            bNumeric = false;
        }
        return bNumeric;
    }

    internal static ATL.CComPtr<IUnknown>* Construct(ATL.CComPtr<IUnknown>* a)
    {
        // Clearing the base pointer is the whole construction; no reference is taken.
        Construct((ATL.CComPtrBase<IUnknown>*)a);
        return a;
    }
    
    /// <summary>
    /// Returns the held pointer, recast to the wrapper type. No reference-count call is made here.
    /// </summary>
    internal static ATL._NoAddRefReleaseOnCComPtr<IUnknown>* Dereference(ATL.CComPtrBase<IUnknown>* a) => (ATL._NoAddRefReleaseOnCComPtr<IUnknown>*)a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNull(ATL.CComPtrBase<IUnknown>* a) => a->m_pObject == null;

    internal static ATL.CComPtr<IPropertyDescriptionList>* Construct(ATL.CComPtr<IPropertyDescriptionList>* a)
    {
        Construct((ATL.CComPtrBase<IPropertyDescriptionList>*)a);
        return a;
    }

    /// <summary>
    /// The CComPtrBase address itself is used as the address of its stored pointer, so the
    /// interface pointer must sit at the very start of the object.
    /// </summary>
    internal static IPropertyDescriptionList** AddressOf(ATL.CComPtrBase<IPropertyDescriptionList>* a) => (IPropertyDescriptionList**)a;

    internal static ATL._NoAddRefReleaseOnCComPtr<IPropertyDescriptionList>* Dereference(ATL.CComPtrBase<IPropertyDescriptionList>* a) => (ATL._NoAddRefReleaseOnCComPtr<IPropertyDescriptionList>*)a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNull(ATL.CComPtrBase<IPropertyDescriptionList>* a) => a->m_pObject == null;


    internal static ATL.CComPtr<IPropertyDescription>* Construct(ATL.CComPtr<IPropertyDescription>* a)
    {
        Construct((ATL.CComPtrBase<IPropertyDescription>*)a);
        return a;
    }

    /// <summary>
    /// Returns the raw interface pointer, which is null when nothing is held.
    /// </summary>
    internal static IPropertyDescription* GetInterface(ATL.CComPtrBase<IPropertyDescription>* a) => a->m_pObject;

    internal static IPropertyDescription** AddressOf(ATL.CComPtrBase<IPropertyDescription>* a) => (IPropertyDescription**)a;

    internal static ATL._NoAddRefReleaseOnCComPtr<IPropertyDescription>* Dereference(ATL.CComPtrBase<IPropertyDescription>* a) => (ATL._NoAddRefReleaseOnCComPtr<IPropertyDescription>*)a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNull(ATL.CComPtrBase<IPropertyDescription>* a) => a->m_pObject == null;
	
	internal static ATL.CComPtrBase<IUnknown>* Construct(ATL.CComPtrBase<IUnknown>* a)
	{
	    a->m_pObject = null;
		return a;
	}

	internal static ATL.CComPtrBase<IPropertyDescriptionList>* Construct(ATL.CComPtrBase<IPropertyDescriptionList>* a)
	{
	    a->m_pObject = null;
		return a;
	}

	internal static ATL.CComPtrBase<IPropertyDescription>* Construct(ATL.CComPtrBase<IPropertyDescription>* a)
	{
	    a->m_pObject = null;
		return a;
	}

    /// <summary>
    /// Returns the number of entries in the map. HasAnyProperty and GetStartPosition both test this
    /// value.
    /// </summary>
    internal static int GetCount(CMap* a) => a->m_nCount;

    internal static void SetAt(CMap* a, char* key, IPropertyDescription* newValue)
    {
	    // GetOrInsert supplies the slot for key. Assign then puts newValue there through
	    // AtlComPtrAssign, unless the slot already holds that same pointer.
	    Assign(GetOrInsert(a, key), newValue);
    }
    
    /// <summary>
    /// -1 here is only a non-null marker that iteration can begin; it is not an address. An empty
    /// map gives null.
    /// </summary>
    internal static __POSITION* GetStartPosition(CMap* a) => a->m_nCount != 0 ? (__POSITION*)(-1) : null;

    /// <summary>
    /// Casts the typed out-pointer address to the void** form that QueryInterface-style calls take.
    /// </summary>
    internal static void** IID_PPV_ARGS_Helper(IPropertyDescriptionList** pp) => (void**)pp;

    internal static void** IID_PPV_ARGS_Helper(IPropertyDescription** pp) => (void**)pp;
    
    internal static void Destruct(CMap.CAssoc* pAssocRet)
    {
        // The association is torn down as the pair it begins with.
        Destruct((CMap.CPair*)pAssocRet);
    }

    internal static IPropertyDescription* Assign(ATL.CComPtr<IPropertyDescription>* a, IPropertyDescription* lp)
    {
        // When the same pointer is already held, AtlComPtrAssign is skipped and the current
        // pointer is returned unchanged.
        return IsNotEqual((ATL.CComPtrBase<IPropertyDescription>*)a, lp) ? (IPropertyDescription*)AtlComPtrAssign((IUnknown**)a, (IUnknown*)lp) : GetInterface((ATL.CComPtrBase<IPropertyDescription>*)a);
    }

    internal static IPropertyDescription* Assign(ATL.CComPtr<IPropertyDescription>* a, ATL.CComPtr<IPropertyDescription>* lp)
    {
        // Compares the two held pointers. When they differ, lp's pointer replaces a's through
        // AtlComPtrAssign; when they match, a's pointer comes back unchanged.
        return IsNotEqual((ATL.CComPtrBase<IPropertyDescription>*)a, GetInterface((ATL.CComPtrBase<IPropertyDescription>*)lp)) ? (IPropertyDescription*)AtlComPtrAssign((IUnknown**)a, (IUnknown*)GetInterface((ATL.CComPtrBase<IPropertyDescription>*)lp)) : GetInterface((ATL.CComPtrBase<IPropertyDescription>*)a);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNotEqual(ATL.CComPtrBase<IPropertyDescription>* a, IPropertyDescription* pT)
    {
        return !IsEqual(a, pT);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsEqual(ATL.CComPtrBase<IPropertyDescription>* a, IPropertyDescription* pT)
    {
        // Equality compares only the raw interface pointers.
        return GetInterface(a) == pT;
    }

    internal static void SerializeElements(CArchive* ar, ATL.CComPtr<IPropertyDescription>* pElements, int nCount)
    {
	    // A null array is accepted only with a count of 0, in which case both loops below do
	    // nothing.
	    if (nCount != 0 && pElements == null)
		    AfxThrowInvalidArgException();

	    // default is bitwise read/write
	    if (IsStoring(ar) != 0)
	    {
		    // Write data in chunks of at most INT_MAX / 4 elements.
		    const UINT nMaxBlock = int.MaxValue / 4;

		    // The raw bytes of the array are written, four per element, in chunks of at most
		    // int.MaxValue/4 (536870911) elements. Example: 10 elements go out as one 40-byte
		    // write.
		    for (UINT nWritten = (UINT)nCount; nWritten > 0; )
		    {
			    UINT nWriteThisTime = (nWritten < nMaxBlock) ? nWritten : nMaxBlock;

			    Write(ar, (void*)pElements, nWriteThisTime * 4);

			    nWritten -= nWriteThisTime;
			    // The pointer moves forward in bytes, by the same four-per-element size that was
			    // just written.
			    pElements = (ATL.CComPtr<IPropertyDescription>*)((nint)pElements + (int)(nWriteThisTime * 4));
		    }
	    }
	    else
	    {
		    // Read data in chunks of at most INT_MAX / 4 elements.
		    const UINT nMaxBlock = int.MaxValue / 4;

		    for (UINT nRead = (UINT)nCount; nRead > 0; )
		    {
			    UINT nReadThisTime = (nRead < nMaxBlock) ? nRead : nMaxBlock;
			    // EnsureRead throws if fewer bytes arrive than asked for, so a short archive stops
			    // the read midway.
			    EnsureRead(ar, (void*)pElements, nReadThisTime * 4);

			    nRead -= nReadThisTime;
			    pElements = (ATL.CComPtr<IPropertyDescription>*)((nint)pElements + (int)(nReadThisTime * 4));
		    }
	    }
    }

    internal static void InitHashTable(CMap* a, UINT hashSize, BOOL bAllocNow)
    {
        // Any existing table is released first, so calling this again replaces the bucket array
        // instead of keeping both.
        if (a->m_pHashTable != null)
	    {
            delete(a->m_pHashTable);
            a->m_pHashTable = null;
	    }

	    if (bAllocNow != 0)
	    {
		    // Saturates instead of wrapping: a table of up to uint.MaxValue bytes of bucket
		    // pointers is asked for as it is, and anything larger asks for uint.MaxValue bytes so
		    // it never gets a small buffer.
		    UINT num = hashSize <= uint.MaxValue / (UINT)sizeof(CMap.CAssoc*) ? hashSize * (UINT)sizeof(CMap.CAssoc*) : uint.MaxValue;
            // Example: 17 buckets with 8-byte pointers ask for 136 bytes.
            a->m_pHashTable = (CMap.CAssoc**)@new(num);

		    if (a->m_pHashTable == null)
			    AfxThrowInvalidArgException();

		    // Every bucket starts as null, which means that chain is empty.
		    memset(a->m_pHashTable, 0, hashSize * (UINT)sizeof(CMap.CAssoc*));
	    }

	    // The size is recorded even when bAllocNow is 0 and no table exists yet.
	    a->m_nHashTableSize = (int)hashSize;
    }

    internal static int CompareElements(ATL.CString* pElement1, char** pElement2)
    {
	    if (pElement1 == null || pElement2 == null)
		    AfxThrowInvalidArgException();

	    // Throws on either null and otherwise maps IsEqual's result to 1 or 0.
	    return IsEqual(pElement1, *pElement2) ? 1 : 0;
    }

    internal static CMap.CAssoc* Construct(CMap.CAssoc* pRetValue, char* key)
    {
        // The key goes to the CPair part of the association; the returned pointer is the same
        // block.
        Construct((CMap.CPair*)pRetValue, key);
	    return pRetValue;
    }

    /// <summary>
    /// The body is empty.
    /// </summary>
    internal static void Dump(CObject* a, CDumpContext* dc)
    {
    }

    /// <summary>
    /// The body is empty.
    /// </summary>
    internal static void AssertValid(CObject* a)
    {
    }

    /// <summary>
    /// Returns the address of the data member inside the CPlex block.
    /// </summary>
    internal static void* data(CPlex* a) => &a->data;

    internal static void EnsureRead(CArchive* ar, void* lpBuf, UINT nCount)
    {
        // Read reports how many bytes it delivered. Anything other than the full nCount is treated
        // as a failure.
        UINT num = Read(ar, lpBuf, nCount);
        if (num != nCount)
        {
            // Throws AfxThrowArchiveException with cause 3 and no further detail.
            AfxThrowArchiveException(3, 0);
        }
    }

    internal static void bye(void* p)
    {
        // Forwards the pointer to the one-argument delete overload.
        delete(p);
    }

    /// <summary>
    /// Bit 0 of m_nMode clear means the archive is storing. Example: a mode of 1 is loading, so the
    /// result is 0.
    /// </summary>
    internal static int IsStoring(CArchive* a) => (a->m_nMode & 1) == 0 ? 1 : 0;

    /// <summary>
    /// The body is empty.
    /// </summary>
    internal static void Serialize(CObject* a, CArchive* ar)
    {
    }

    /// <summary>
    /// The body is empty.
    /// </summary>
    internal static void byh(CObject* pOb)
    {
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static CObject* byi(CObject* a) => a;

    internal static int Add(CStringArray* a, char* newElement)
    {
        // The new element goes at index m_nSize, so SetAtGrow extends the array by one. Example: a
        // size of 4 puts it at index 4 and returns 4.
        int nIndex = a->m_nSize;
        SetAtGrow(a, nIndex, newElement);
        return nIndex;
    }

    internal static PROPDESC_TYPE_FLAGS BitwiseAnd(PROPDESC_TYPE_FLAGS a, PROPDESC_TYPE_FLAGS b)
    {
        // Masks one flag set with another, so a nonzero result means the two share a bit.
        return (PROPDESC_TYPE_FLAGS)((uint)a & (uint)b);
    }

    internal static PROPDESC_VIEW_FLAGS BitwiseAnd(PROPDESC_VIEW_FLAGS a, PROPDESC_VIEW_FLAGS b)
    {
        return (PROPDESC_VIEW_FLAGS)((uint)a & (uint)b);
    }

    internal static int Add(CStringArray* a, ATL.CString* newElement)
    {
        // Same as the char* overload: the element is appended at the current size, and that index
        // is returned.
        int nIndex = a->m_nSize;
        SetAtGrow(a, nIndex, newElement);
        return nIndex;
    }

    /// <summary>
    /// The four storage-related Destruct overloads each cast to the base type and defer cleanup to
    /// it.
    /// </summary>
    internal static void Destruct(ATL.CComPtr<IStorage>* a)
    {
        Destruct((ATL.CComPtrBase<IStorage>*)a);
    }

    internal static void Destruct(ATL.CComPtr<IPropertySetStorage>* a)
    {
        Destruct((ATL.CComPtrBase<IPropertySetStorage>*)a);
    }

    internal static void Destruct(ATL.CComPtr<IPropertyStorage>* a)
    {
        Destruct((ATL.CComPtrBase<IPropertyStorage>*)a);
    }

    internal static void Destruct(ATL.CComPtr<IEnumSTATPROPSTG>* a)
    {
        Destruct((ATL.CComPtrBase<IEnumSTATPROPSTG>*)a);
    }

    internal static ATL.CComPtr<IStorage>* Construct(ATL.CComPtr<IStorage>* a)
    {
        // Same pattern as the other CComPtr constructors: only the base pointer is cleared.
        Construct((ATL.CComPtrBase<IStorage>*)a);
        return a;
    }

    /// <summary>
    /// Like the other AddressOf overloads, this relies on the stored pointer sitting at offset 0.
    /// </summary>
    internal static IStorage** AddressOf(ATL.CComPtrBase<IStorage>* a) => (IStorage**)a;

    internal static ATL._NoAddRefReleaseOnCComPtr<IStorage>* Dereference(ATL.CComPtrBase<IStorage>* a) => (ATL._NoAddRefReleaseOnCComPtr<IStorage>*)a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNull(ATL.CComPtrBase<IStorage>* a) => a->m_pObject == null;

    internal static ATL.CComPtr<IPropertySetStorage>* Construct(ATL.CComPtr<IPropertySetStorage>* a)
    {
        Construct((ATL.CComPtrBase<IPropertySetStorage>*)a);
        return a;
    }

    internal static IPropertySetStorage** AddressOf(ATL.CComPtrBase<IPropertySetStorage>* a) => (IPropertySetStorage**)a;

    internal static ATL._NoAddRefReleaseOnCComPtr<IPropertySetStorage>* Dereference(ATL.CComPtrBase<IPropertySetStorage>* a) => (ATL._NoAddRefReleaseOnCComPtr<IPropertySetStorage>*)a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNull(ATL.CComPtrBase<IPropertySetStorage>* a) => a->m_pObject == null;

    internal static ATL.CComPtr<IPropertyStorage>* Construct(ATL.CComPtr<IPropertyStorage>* a)
    {
        Construct((ATL.CComPtrBase<IPropertyStorage>*)a);
        return a;
    }

    internal static IPropertyStorage** AddressOf(ATL.CComPtrBase<IPropertyStorage>* a) => (IPropertyStorage**)a;

    internal static ATL._NoAddRefReleaseOnCComPtr<IPropertyStorage>* Dereference(ATL.CComPtrBase<IPropertyStorage>* a) => (ATL._NoAddRefReleaseOnCComPtr<IPropertyStorage>*)a->m_pObject;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNull(ATL.CComPtrBase<IPropertyStorage>* a) => a->m_pObject == null;

    internal static ATL.CComPtr<IEnumSTATPROPSTG>* Construct(ATL.CComPtr<IEnumSTATPROPSTG>* a)
    {
        Construct((ATL.CComPtrBase<IEnumSTATPROPSTG>*)a);
        return a;
    }

    /// <summary>
    /// This overload takes the field's address explicitly, which gives the same location the
    /// casting overloads use.
    /// </summary>
    internal static IEnumSTATPROPSTG** AddressOf(ATL.CComPtrBase<IEnumSTATPROPSTG>* a) => (IEnumSTATPROPSTG**)(&a->m_pObject);

    internal static IEnumSTATPROPSTG* GetInterface(ATL.CComPtrBase<IEnumSTATPROPSTG>* a) => a->m_pObject;

    internal static ATL._NoAddRefReleaseOnCComPtr<IEnumSTATPROPSTG>* Dereference(ATL.CComPtrBase<IEnumSTATPROPSTG>* a) => (ATL._NoAddRefReleaseOnCComPtr<IEnumSTATPROPSTG>*)a->m_pObject;

    internal static ATL.CComPtrBase<IStorage>* Construct(ATL.CComPtrBase<IStorage>* a)
    {
	    // A null m_pObject is the empty state that IsNull and the Destruct overloads expect.
	    a->m_pObject = null;
	    return a;
    }

    internal static ATL.CComPtrBase<IPropertySetStorage>* Construct(ATL.CComPtrBase<IPropertySetStorage>* a)
    {
	    a->m_pObject = null;
	    return a;
    }

    internal static ATL.CComPtrBase<IPropertyStorage>* Construct(ATL.CComPtrBase<IPropertyStorage>* a)
    {
	    a->m_pObject = null;
	    return a;
    }

    internal static ATL.CComPtrBase<IEnumSTATPROPSTG>* Construct(ATL.CComPtrBase<IEnumSTATPROPSTG>* a)
    {
	    a->m_pObject = null;
	    return a;
    }

    /// <summary>
    /// Returns the string manager that MFC supplies.
    /// </summary>
    internal static IAtlStringMgr* GetDefaultManager() => AfxGetStringManager();

    internal static COleDateTime.DateTimeStatus GetStatus(ATL.COleDateTime* a)
    {
        return a->m_status;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetAsSystemTime(ATL.COleDateTime* a, _SYSTEMTIME* sysTime)
    {
        // An invalid status returns false without attempting the conversion, and sysTime is then
        // left untouched.
        return (GetStatus(a) == COleDateTime.DateTimeStatus.valid) && VariantTimeToSystemTime(a->m_dt, sysTime) != 0;
    }

    internal static void bzz(CLicense* a)
    {
        // A null handle means nothing is loaded, so the call returns and changes nothing. A second
        // call therefore does nothing.
        if (a->hInst == null)
            return;
        
        // The library is freed first. Then the handle and all five interface fields are set to
        // null without any call being made on them.
        FreeLibrary(a->hInst);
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
        // The result is true as soon as any of the four fields is nonzero.
        if (a->field12 == 0 && a->field13 == 0 && a->field14 == 0 && a->field15 == 0)
            return false;
        else
            return true;
    }

    internal static std.wstring* move_assign(std.wstring* a, std.wstring* _Right)
    {
        // forward returns _Right unchanged, so a move-assign does the same whole-string assign as
        // copy_assign.
        return assign(a, forward(_Right));
    }

    internal static std.wstring* copy_assign(std.wstring* a, std.wstring* b)
    {
        return assign(a, b);
    }

    internal static std.allocator* get_allocator(std.wstring* a, std.allocator* _Dest)
    {
        // The std.allocator member at byte offset 0x18 is copied into _Dest, which is also the
        // return value.
        Construct(_Dest, (std.allocator*)((nint)a + 0x18));
        return _Dest;
    }

    internal static std.wstring* assign(std.wstring* a, std.wstring* _Right)
    {
        // Position 0 with a count of npos selects the whole of _Right.
        return assign(a, _Right, 0u, npos);
    }

    internal static std.allocator* forward(std.allocator* _Arg)
    {
        return _Arg;
    }

    internal static std.wstring* forward(std.wstring* _Arg)
    {
        return _Arg;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNotEqual(std.allocator* _Left, std.allocator* a)
    {
        // IsEqual always returns true, so this always returns false.
        return !IsEqual(_Left, a);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsEqual(std.allocator* a, std.allocator* b)
    {
        // Every allocator compares equal to every other.
        return true;
    }

    internal static void cbc(CLicenseKC* a)
    {
        // With no handle loaded, this returns at once. Otherwise it frees the library and clears
        // the handle, so calling it again is harmless.
        if (a->hInst == null)
            return;

        FreeLibrary(a->hInst);
        a->hInst = null;
    }

    internal static int Term(CComCriticalSection* a)
    {
        // The critical section object is expected to begin at a's address. The result is always 0.
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
        return 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static ATL.qe* Assign(ATL.qe* a, ATL.qe* lp)
    {
        // Only the first int of lp is passed on, and cdo applies it to a viewed as an se. a is
        // then returned for chaining.
        cdo((ATL.se*)a, *(int*)lp);
        return a;
    }
}
