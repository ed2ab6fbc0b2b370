using System.Runtime.InteropServices;

/// <summary>The native side of SystemProperty: the property descriptions by canonical name.</summary>
[StructLayout(LayoutKind.Explicit)]
internal struct CCsSystemProperty
{
    [FieldOffset(4)] internal CMap m_mapProperty;
}

/// <summary>The XP variant; it shares CCsSystemProperty's layout.</summary>
[StructLayout(LayoutKind.Explicit)]
internal struct CCsSystemPropertyXP
{
    [FieldOffset(4)] internal CMap m_mapProperty;
}

internal unsafe partial class Module1
{
    /// <summary>A new CCsSystemProperty with an empty map.</summary>
    internal static CCsSystemProperty* NewSystemProperty()
    {
        CCsSystemProperty* a = (CCsSystemProperty*)calloc(1, (nuint)sizeof(CCsSystemProperty));
        Construct(&a->m_mapProperty);
        return a;
    }

    /// <summary>Releases every stored description and frees the object.</summary>
    internal static void DeleteSystemProperty(CCsSystemProperty* a)
    {
        RemoveAll(&a->m_mapProperty);
        delete(a);
    }

    internal static IPropertyDescription* GetDescription(CCsSystemProperty* a, char* lpszCanonicalName)
    {
        ATL.CComPtr<IPropertyDescription>* pValue = Lookup(&a->m_mapProperty, lpszCanonicalName);
        return pValue != null ? GetInterface((ATL.CComPtrBase<IPropertyDescription>*)pValue) : null;
    }

    internal static PROPDESC_DISPLAYTYPE GetDisplayType(CCsSystemProperty* a, IPropertyDescription* pDesc)
    {
        PROPDESC_DISPLAYTYPE displayType = PROPDESC_DISPLAYTYPE.PDDT_STRING;
        if (pDesc != null)
            pDesc->GetDisplayType(&displayType);
        return displayType;
    }

    internal static bool IsNumeric(CCsSystemProperty* a, char* lpszCanonicalName)
    {
        return GetDisplayType(a, lpszCanonicalName) == PROPDESC_DISPLAYTYPE.PDDT_NUMBER;
    }

    /// <summary>The property's variant type; 0 (VT_EMPTY) when the name is unknown.</summary>
    internal static int GetPropertyType(CCsSystemPropertyXP* a, char* lpszCanonicalName)
    {
        IPropertyDescription* pDesc = GetDescription((CCsSystemProperty*)a, lpszCanonicalName);
        ushort vt = 0;
        if (pDesc != null)
            pDesc->GetPropertyType(&vt);
        return vt;
    }
}
