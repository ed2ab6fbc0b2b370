/*
 * Declares a COM interface with one method whose result is marshalled from a VARIANT and whose
 * status comes back through a SwDmPreviewError out parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SwDocumentMgr
{
    /// <summary>?對A摜PNG`擾oC^API</summary>
    [ComImport, Guid("0245EA0B-3622-428B-A7A6-896B512DC2B9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface ISwDMDocument11
    {
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetPreviewPNGBitmapBytes(out SwDmPreviewError result);
    }

}
