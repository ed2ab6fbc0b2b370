/*
 * Declares COM interfaces that are matched to the native ones by Guid and called through IUnknown
 * vtables, so the order of the members fixes which native slot each call reaches. Reordering or
 * removing a member changes what gets invoked. ISwDMDocument13 extends the earlier document
 * interfaces and adds a reference query whose extra results come back through out VARIANT
 * parameters. Strings cross as BSTRs, and the save calls report their status as
 * SwDmDocumentSaveError values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SwDocumentMgr
{
    /// <summary>hLg</summary>
    [ComImport, Guid("304F1E9E-9096-466A-A3A6-379C0AC630A6"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISwDMDocument13 : ISwDMDocument12, ISwDMDocument10, ISwDMDocument9, ISwDMDocument8, ISwDMDocument7, ISwDMDocument6, ISwDMDocument5, ISwDMDocument4, ISwDMDocument3, ISwDMDocument2, ISwDMDocument
    {
        /// <remarks>SWd</remarks>
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetAllExternalReferences4([In, MarshalAs(UnmanagedType.Interface)] SwDMSearchOption pSrcOption, [MarshalAs(UnmanagedType.Struct)] out object brokenRefVar, [MarshalAs(UnmanagedType.Struct)] out object IsVirtual, [MarshalAs(UnmanagedType.Struct)] out object TimeStamp);
    }

    /// <summary>hLg</summary>
    [ComImport, Guid("9563DEA3-1ABB-4C3E-A5FD-983F8F1A2489"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface ISwDMDocument
    {
        /// <summary>fㄦǂݎp[eB</summary>
        string FullName
        {
            // The marshaller copies the returned BSTR into a managed string and frees the native
            // one, so a caller holds only the managed copy.
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <remarks>u֑qAɒu</remarks>
        void ReplaceReference([In, MarshalAs(UnmanagedType.BStr)] string OriginalReference, [In, MarshalAs(UnmanagedType.BStr)] string ReplacementReference);

        /// <remarks>J^Cgp̊Ğo</remarks>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomProperty([In, MarshalAs(UnmanagedType.BStr)] string FieldName, out SwDmCustomInfoType type);

        /// <remarks>J^Cgp̊ĎݒuA쐬</remarks>
        void SetCustomProperty([In, MarshalAs(UnmanagedType.BStr)] string FieldName, [In, MarshalAs(UnmanagedType.BStr)] string newValue);

        /// <remarks>㰁AJ^Cgp̥IuWFNgXg</remarks>
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCustomPropertyNames();

        /// <remarks>ẴhLgI</remarks>
        void CloseDoc();

        /// <remarks>㏑ۑB</remarks>
        SwDmDocumentSaveError Save();

        /// <remarks>̖O𕥂ĕۑB</remarks>
        SwDmDocumentSaveError SaveAs([In, MarshalAs(UnmanagedType.BStr)] string saveName);
    }
}
