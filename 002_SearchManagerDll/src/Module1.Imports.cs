/*
 * Declares P/Invoke entry points into the C runtime for raw memory work, into kernel32 for
 * unloading libraries, formatting messages and deleting critical sections, and into oleaut32 for
 * VARIANT, BSTR and date conversion. It also defines C++-style new and delete on top of malloc and
 * free. Blocks from calloc, malloc and @new all come from msvcrt's heap, so each must be released
 * with free or delete.
 */
using System.Runtime.InteropServices;
using UINT = System.UInt32;

// The C runtime and Windows entry points that the native helpers call.
internal unsafe partial class Module1
{
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* memmove(void* _Dst, void* _Src, nuint _Size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* memset(void* _Dst, int _Val, nuint _Size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* malloc(nuint _Size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* calloc(nuint _Count, nuint _Size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void free(void* _Memory);

    // operator new and operator delete
    internal static void* @new(UINT n) => malloc(n);

    internal static void delete(void* p) => free(p);

    [DllImport("kernel32.dll")]
    internal static extern int FreeLibrary(void* hLibModule);

    [DllImport("kernel32.dll")]
    internal static extern UINT FormatMessageW(UINT dwFlags, void* lpSource, UINT dwMessageId, UINT dwLanguageId, char* lpBuffer, UINT nSize, sbyte** Arguments);

    [DllImport("kernel32.dll")]
    internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

    [DllImport("oleaut32.dll")]
    internal static extern int VariantClear(tagVARIANT* pvarg);

    [DllImport("oleaut32.dll")]
    internal static extern void SysFreeString(char* bstrString);

    [DllImport("oleaut32.dll")]
    internal static extern int VariantTimeToSystemTime(double vtime, _SYSTEMTIME* lpSystemTime);
}
