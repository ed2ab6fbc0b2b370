// Stand-in for the Windows SDK shapes that Module1 uses: the structures and COM interfaces as
// plain structs, members only as Module1 touches them. Every interface starts with IUnknown,
// which counts references and frees the object when the last one is released.
using System.Runtime.InteropServices;

internal unsafe struct IUnknown
{
    internal int m_cRef;
    /// <summary>Called with the object before it is freed (a delegate*&lt;IUnknown*, void&gt;), or null.</summary>
    internal void* m_pfnFinalRelease;

    internal uint AddRef() => (uint)++m_cRef;

    internal uint Release()
    {
        int cRef = --m_cRef;
        if (cRef == 0)
        {
            fixed (IUnknown* p = &this)
            {
                if (m_pfnFinalRelease != null)
                    ((delegate*<IUnknown*, void>)m_pfnFinalRelease)(p);
                Module1.delete(p);
            }
        }
        return (uint)cRef;
    }
}

internal struct IStorage { internal IUnknown unk; }
internal struct IPropertySetStorage { internal IUnknown unk; }
internal struct IPropertyStorage { internal IUnknown unk; }
internal struct IEnumSTATPROPSTG { internal IUnknown unk; }
internal struct IAtlStringMgr { internal IUnknown unk; }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagVARIANT { internal ushort vt; }

internal struct _SYSTEMTIME
{
    internal ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
}

internal unsafe struct _RTL_CRITICAL_SECTION
{
    internal void* DebugInfo;
    internal int LockCount;
    internal int RecursionCount;
    internal void* OwningThread;
    internal void* LockSemaphore;
    internal nuint SpinCount;
}

internal enum PROPDESC_TYPE_FLAGS : uint
{
    PDTF_ISVIEWABLE = 0x00000080,
    PDTF_MASK_ALL = 0x80001fff,
}

internal enum PROPDESC_VIEW_FLAGS : uint
{
    PDVF_SHOWBYDEFAULT = 0x00000040,
}

internal enum PROPDESC_DISPLAYTYPE
{
    PDDT_STRING = 0,
    PDDT_NUMBER = 1,
}
