/*
 * Declares enums embedded for COM type equivalence: each TypeIdentifier pairs a library scope Guid
 * with a full type name, so these match the native enums by identity rather than by assembly.
 * Their numbers are what cross the COM boundary, so each value must stay exactly as declared.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SwDocumentMgr
{
    /// <summary>CXg {</summary>
    [Guid("453E6E97-6541-404F-95A1-9DD3E30B3296"), TypeIdentifier("4f55c30f-4cfd-49e9-a1a2-00c161ef4395", "SwDocumentMgr.SwDmCustomInfoType")]
    public enum SwDmCustomInfoType
    {
        swDmCustomInfoUnknown = 0,
        /// <summary>
        /// The values are not consecutive (Text is 30, Number is 3), so compare against the members
        /// and never treat a value as an index or a range.
        /// </summary>
        swDmCustomInfoText = 30,
        swDmCustomInfoDate = 0x40,
        swDmCustomInfoNumber = 3,
        swDmCustomInfoYesOrNo = 11
    }

    /// <summary>Jғ@</summary>
    [Guid("B3373D34-0D7B-4E3B-8458-A84D54ECF47C"), TypeIdentifier("4f55c30f-4cfd-49e9-a1a2-00c161ef4395", "SwDocumentMgr.SwDmDocumentOpenError")]
    public enum SwDmDocumentOpenError
    {
        swDmDocumentOpenErrorNone = 0,
        swDmDocumentOpenErrorFail = 1,
        swDmDocumentOpenErrorNonSW = 2,
        swDmDocumentOpenErrorFileNotFound = 3,
        swDmDocumentOpenErrorFileReadOnly = 4,
        swDmDocumentOpenErrorNoLicense = 5,
        swDmDocumentOpenErrorFutureVersion = 6
    }

    /// <summary>ۑ</summary>
    [Guid("EB215E1E-D9FD-47E6-A9E3-4E4C52D3A34D"), TypeIdentifier("4f55c30f-4cfd-49e9-a1a2-00c161ef4395", "SwDocumentMgr.SwDmDocumentSaveError")]
    public enum SwDmDocumentSaveError
    {
        swDmDocumentSaveErrorNone = 0,
        /// <summary>
        /// ReadOnly (2) is declared before Fail (1), and the explicit numbers fix each meaning, so
        /// moving a line changes nothing but changing a number breaks matching.
        /// </summary>
        swDmDocumentSaveErrorReadOnly = 2,
        swDmDocumentSaveErrorFail = 1
    }

    /// <summary>Ȍ</summary>
    [Guid("46AC2AEE-4EE9-4A29-9966-78300320C0F6"), TypeIdentifier("4f55c30f-4cfd-49e9-a1a2-00c161ef4395", "SwDocumentMgr.SwDmDocumentType")]
    public enum SwDmDocumentType
    {
        swDmDocumentUnknown = 0,
        swDmDocumentPart = 1,
        swDmDocumentAssembly = 2,
        swDmDocumentDrawing = 3
    }

    /// <summary>PNG`̎T摜擾G[</summary>
    [Guid("DFE025C8-3F62-4EBF-9DD9-7CE27AF2D2A9"), TypeIdentifier("4f55c30f-4cfd-49e9-a1a2-00c161ef4395", "SwDocumentMgr.SwDmPreviewError")]
    public enum SwDmPreviewError
    {
        /// <summary>
        /// Zero means success; the failure values are 1, 2 and 4, with 3 unused.
        /// </summary>
        swDmPreviewErrorNone = 0,
        swDmPreviewErrorFileOpen = 1,
        swDmPreviewErrorNoPreview = 2,
        swDmPreviewErrorMakeBmpFail = 4
    }

    /// <summary>GXf[^ԁiCXg[h̗L無</summary>
    [Guid("023822B8-2716-4104-81EF-F0A105184BBA"), TypeIdentifier("4f55c30f-4cfd-49e9-a1a2-00c161ef4395", "SwDocumentMgr.SwDmReferenceStatus")]
    public enum SwDmReferenceStatus
    {
        /// <summary>
        /// Unknown is zero, so an unset field of this type reads as Unknown rather than Broken or
        /// NotBroken.
        /// </summary>
        swDmReferenceStatusUnknown = 0,
        swDmReferenceStatusBroken = 1,
        swDmReferenceStatusNotBroken = 2
    }
}
