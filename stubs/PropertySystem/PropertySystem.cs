// Stand-in for the Windows property system (a host service): it holds a handful of registered
// property descriptions and hands them out through IPropertyDescriptionList, as the system's
// enumeration call does. Not the real property system; the objects are reference counted
// through IUnknown.
using System.Runtime.InteropServices;

internal enum PROPDESC_ENUMFILTER { PDEF_ALL = 0 }

internal unsafe struct IPropertyDescription
{
    internal IUnknown unk;
    internal fixed char m_szCanonicalName[64];
    internal PROPDESC_TYPE_FLAGS m_typeFlags;
    internal PROPDESC_VIEW_FLAGS m_viewFlags;
    internal PROPDESC_DISPLAYTYPE m_displayType;
    internal ushort m_vt;

    /// <summary>The name stays owned by the description.</summary>
    internal int GetCanonicalName(char** ppszName)
    {
        // Unlike Windows, whose GetCanonicalName returns a CoTaskMemAlloc copy that the caller
        // must free, this stub hands out a pointer into the description itself.
        fixed (char* psz = m_szCanonicalName)
            *ppszName = psz;
        return 0;
    }

    internal int GetPropertyType(ushort* pvartype) { *pvartype = m_vt; return 0; }

    internal int GetTypeFlags(PROPDESC_TYPE_FLAGS mask, PROPDESC_TYPE_FLAGS* ppdtFlags)
    {
        *ppdtFlags = (PROPDESC_TYPE_FLAGS)((uint)m_typeFlags & (uint)mask);
        return 0;
    }

    internal int GetViewFlags(PROPDESC_VIEW_FLAGS* ppdvFlags) { *ppdvFlags = m_viewFlags; return 0; }

    internal int GetDisplayType(PROPDESC_DISPLAYTYPE* pdisplaytype) { *pdisplaytype = m_displayType; return 0; }
}

internal unsafe struct IPropertyDescriptionList
{
    internal IUnknown unk;
    internal uint m_nCount;
    internal IPropertyDescription** m_ppItems;

    internal int GetCount(uint* pcElem) { *pcElem = m_nCount; return 0; }

    internal int GetAt(uint iElem, void** ppv)
    {
        if (iElem >= m_nCount)
            return unchecked((int)0x80070057); // E_INVALIDARG
        m_ppItems[iElem]->unk.AddRef();
        *ppv = m_ppItems[iElem];
        return 0;
    }
}

internal unsafe partial class Module1
{
    private const PROPDESC_TYPE_FLAGS Viewable = PROPDESC_TYPE_FLAGS.PDTF_ISVIEWABLE;
    private const PROPDESC_VIEW_FLAGS ByDefault = PROPDESC_VIEW_FLAGS.PDVF_SHOWBYDEFAULT;

    private static readonly (string Name, PROPDESC_TYPE_FLAGS Type, PROPDESC_VIEW_FLAGS View, PROPDESC_DISPLAYTYPE Display, ushort Vt)[] s_registeredDescriptions =
    {
        ("System.Title", Viewable, ByDefault, PROPDESC_DISPLAYTYPE.PDDT_STRING, 31),  // VT_LPWSTR
        ("System.Size", Viewable, ByDefault, PROPDESC_DISPLAYTYPE.PDDT_NUMBER, 21),   // VT_UI8
        ("System.Author", Viewable, 0, PROPDESC_DISPLAYTYPE.PDDT_STRING, 0x101f),     // VT_VECTOR | VT_LPWSTR
        ("System.ThumbnailCacheId", 0, 0, PROPDESC_DISPLAYTYPE.PDDT_NUMBER, 21),      // not viewable
    };

    private static void* NewObject(int cb, delegate*<IUnknown*, void> pfnFinalRelease)
    {
        IUnknown* p = (IUnknown*)calloc(1, (nuint)cb);
        p->m_cRef = 1;
        p->m_pfnFinalRelease = pfnFinalRelease;
        return p;
    }

    private static void FinalReleaseList(IUnknown* p)
    {
        IPropertyDescriptionList* pList = (IPropertyDescriptionList*)p;
        for (uint i = 0; i < pList->m_nCount; i++)
            pList->m_ppItems[i]->unk.Release();
        delete(pList->m_ppItems);
    }

    /// <summary>Hands out a new list of every registered property description.</summary>
    internal static int PSEnumeratePropertyDescriptions(PROPDESC_ENUMFILTER filterOn, void** ppv)
    {
        // filterOn is ignored and the list holds only the four fixed entries, while the Windows
        // call applies the filter and lists every description registered on the system.
        IPropertyDescriptionList* pList = (IPropertyDescriptionList*)NewObject(sizeof(IPropertyDescriptionList), &FinalReleaseList);
        pList->m_nCount = (uint)s_registeredDescriptions.Length;
        pList->m_ppItems = (IPropertyDescription**)@new((uint)(s_registeredDescriptions.Length * sizeof(void*)));
        for (int i = 0; i < s_registeredDescriptions.Length; i++)
        {
            var entry = s_registeredDescriptions[i];
            IPropertyDescription* pDesc = (IPropertyDescription*)NewObject(sizeof(IPropertyDescription), null);
            for (int c = 0; c < entry.Name.Length; c++)
                pDesc->m_szCanonicalName[c] = entry.Name[c];
            pDesc->m_typeFlags = entry.Type;
            pDesc->m_viewFlags = entry.View;
            pDesc->m_displayType = entry.Display;
            pDesc->m_vt = entry.Vt;
            pList->m_ppItems[i] = pDesc;
        }
        *ppv = pList;
        return 0;
    }
}
