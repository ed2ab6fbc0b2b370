// Stand-in for the MFC types and runtime calls that Module1 uses: CObject, CArchive, CPlex,
// CStringArray, the string-to-interface map (CMap), COleVariant, COleCurrency, CComCriticalSection
// and the Afx calls. Members only as Module1 (and the map's own users) touch them.
using System;
using System.IO;
using System.Runtime.InteropServices;

internal struct CObject { }
internal struct CDumpContext { }
internal struct __POSITION { }

/// <summary>An archive over a memory buffer: it writes at, and reads from, m_lpBufCur.</summary>
internal unsafe struct CArchive
{
    internal int m_nMode;
    internal byte* m_lpBufCur;
    internal byte* m_lpBufMax;
}

internal unsafe struct CPlex
{
    internal CPlex* pNext;
    internal byte data;
}

internal unsafe struct CStringArray
{
    internal ATL.CString* m_pData;
    internal int m_nSize;
}

/// <summary>Map from a CString key to an IPropertyDescription smart pointer (CMap).</summary>
internal unsafe struct CMap
{
    internal CAssoc** m_pHashTable;
    internal int m_nHashTableSize;
    internal int m_nCount;

    internal struct CPair
    {
        internal ATL.CString key;
        internal ATL.CComPtr<IPropertyDescription> value;
    }

    internal struct CAssoc
    {
        internal CPair pair;
        internal CAssoc* pNext;
        internal uint nHashValue;
    }
}

[StructLayout(LayoutKind.Explicit)]
internal struct COleVariant
{
    [FieldOffset(0)] internal ushort vt;
    [FieldOffset(8)] internal double date;
    [FieldOffset(8)] internal double dblVal;
    [FieldOffset(8)] internal float fltVal;
    [FieldOffset(8)] internal byte bVal;
}

internal struct COleCurrency
{
    internal CurrencyStatus m_status;

    internal enum CurrencyStatus { valid = 0, invalid = 1, @null = 2 }
}

internal struct CComCriticalSection { internal _RTL_CRITICAL_SECTION m_sec; }

internal unsafe partial class Module1
{
    private static IAtlStringMgr* s_pStringMgr;

    internal static void AfxThrowInvalidArgException() => throw new ArgumentException();

    internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

    internal static void AfxThrowOleException(int sc) => throw new COMException(null, sc);

    internal static void AfxThrowArchiveException(int cause, nint lpszArchiveName) =>
        throw new IOException("CArchiveException " + cause);

    internal static void AfxVariantInit(tagVARIANT* pVar) => memset(pVar, 0, (nuint)sizeof(tagVARIANT));

    internal static IAtlStringMgr* AfxGetStringManager()
    {
        if (s_pStringMgr == null)
        {
            s_pStringMgr = (IAtlStringMgr*)calloc(1, (nuint)sizeof(IAtlStringMgr));
            s_pStringMgr->unk.m_cRef = 1;
        }
        return s_pStringMgr;
    }

    internal static void Write(CArchive* ar, void* lpBuf, uint nMax)
    {
        // Unlike MFC's CArchive, which flushes a full buffer to its file, this stub throws an
        // archive exception as soon as the memory buffer lacks room for nMax bytes.
        if (ar->m_lpBufMax - ar->m_lpBufCur < nMax)
            AfxThrowArchiveException(1, 0);
        memmove(ar->m_lpBufCur, lpBuf, nMax);
        ar->m_lpBufCur += nMax;
    }

    internal static uint Read(CArchive* ar, void* lpBuf, uint nMax)
    {
        // Unlike MFC's CArchive, which refills the buffer from its file, this stub returns only
        // what is left in the buffer and gives fewer than nMax bytes at the end.
        uint nRead = (uint)Math.Min(nMax, ar->m_lpBufMax - ar->m_lpBufCur);
        memmove(lpBuf, ar->m_lpBufCur, nRead);
        ar->m_lpBufCur += nRead;
        return nRead;
    }

    /// <summary>CStringArray::SetAtGrow for text.</summary>
    internal static void SetAtGrow(CStringArray* a, int nIndex, char* newElement)
    {
        if (nIndex < 0)
            AfxThrowInvalidArgException();
        if (nIndex >= a->m_nSize)
        {
            // The array grows to exactly nIndex + 1 and reallocates on every grow, unlike MFC's
            // CArray, which keeps spare capacity.
            ATL.CString* pNewData = (ATL.CString*)calloc((nuint)(nIndex + 1), (nuint)sizeof(ATL.CString));
            if (a->m_pData != null)
            {
                memmove(pNewData, a->m_pData, (uint)(a->m_nSize * sizeof(ATL.CString)));
                delete(a->m_pData);
            }
            a->m_pData = pNewData;
            a->m_nSize = nIndex + 1;
        }
        Assign(a->m_pData + nIndex, newElement);
    }

    internal static void SetAtGrow(CStringArray* a, int nIndex, ATL.CString* newElement) => SetAtGrow(a, nIndex, newElement->m_pszData);

    /// <summary>The map's constructor: empty, with the default hash size of 17.</summary>
    internal static CMap* Construct(CMap* a)
    {
        a->m_pHashTable = null;
        a->m_nHashTableSize = 17;
        a->m_nCount = 0;
        return a;
    }

    private static uint HashKey(char* key)
    {
        uint nHash = 0;
        while (*key != '\0')
            nHash = (nHash << 5) + nHash + *key++;
        return nHash;
    }

    /// <summary>GetAssocAt: the pair stored under key, or null; *pnHash gets key's bucket.</summary>
    private static CMap.CAssoc* GetAssocAt(CMap* a, char* key, uint* pnHash)
    {
        *pnHash = HashKey(key) % (uint)a->m_nHashTableSize;
        if (a->m_pHashTable == null)
            return null;
        for (CMap.CAssoc* pAssoc = a->m_pHashTable[*pnHash]; pAssoc != null; pAssoc = pAssoc->pNext)
            if (CompareElements(&pAssoc->pair.key, &key) != 0)
                return pAssoc;
        return null;
    }

    /// <summary>The value stored under key, or null; never inserts.</summary>
    internal static ATL.CComPtr<IPropertyDescription>* Lookup(CMap* a, char* key)
    {
        uint nHash;
        CMap.CAssoc* pAssoc = GetAssocAt(a, key, &nHash);
        return pAssoc != null ? &pAssoc->pair.value : null;
    }

    /// <summary>operator[]: the value stored under key, inserted empty when missing.</summary>
    internal static ATL.CComPtr<IPropertyDescription>* GetOrInsert(CMap* a, char* key)
    {
        uint nHash;
        CMap.CAssoc* pAssoc = GetAssocAt(a, key, &nHash);
        if (pAssoc != null)
            return &pAssoc->pair.value;
        if (a->m_pHashTable == null)
            InitHashTable(a, (uint)a->m_nHashTableSize, 1);
        pAssoc = (CMap.CAssoc*)calloc(1, (nuint)sizeof(CMap.CAssoc));
        Construct(pAssoc, key);
        pAssoc->nHashValue = nHash;
        pAssoc->pNext = a->m_pHashTable[pAssoc->nHashValue];
        a->m_pHashTable[pAssoc->nHashValue] = pAssoc;
        a->m_nCount++;
        return &pAssoc->pair.value;
    }

    internal static void Construct(CMap.CPair* a, char* key) => Assign(&a->key, key);

    internal static void Destruct(CMap.CPair* a)
    {
        Destruct(&a->value);
        if (a->key.m_pszData != null)
            delete(a->key.m_pszData);
    }

    /// <summary>Destroys every pair and frees the hash table.</summary>
    internal static void RemoveAll(CMap* a)
    {
        if (a->m_pHashTable != null)
        {
            for (int i = 0; i < a->m_nHashTableSize; i++)
            {
                for (CMap.CAssoc* pAssoc = a->m_pHashTable[i]; pAssoc != null; )
                {
                    CMap.CAssoc* pNext = pAssoc->pNext;
                    Destruct(pAssoc);
                    delete(pAssoc);
                    pAssoc = pNext;
                }
            }
        }
        InitHashTable(a, (uint)a->m_nHashTableSize, 0);
        a->m_nCount = 0;
    }
}
