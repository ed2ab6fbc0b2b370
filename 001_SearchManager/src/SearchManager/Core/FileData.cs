/*
 * Work items added to the shared datalist: an abstract FileData tagged by an eDataType value, with
 * ImageData, ReferenceData and RemoveData each returning its own tag.
 */
using System;
using System.Collections.Generic;

namespace SearchManager.Core
{
    public abstract class FileData
    {
        public enum eDataType
        {
            eImage,
            eReference,
            eRemove,
        };

        /// <summary>
        /// Each subclass returns one fixed tag, so a consumer can switch on DataType to pick the
        /// subclass.
        /// </summary>
        public abstract eDataType DataType
        {
            get;
        }

        public bool Result = false;  //処理が実行されたかのフラグ
    }

    public class ImageData : FileData
    {
        public const int IMAGE_SMALL_TYPE = 3;

        public string Key = String.Empty;
        public string Date = String.Empty;
        public byte[] Image;
        /// <summary>
        /// The default is IMAGE_SMALL_TYPE, which is 3.
        /// </summary>
        public int Type = IMAGE_SMALL_TYPE;

        public override eDataType DataType
        {
            get { return eDataType.eImage; }
        }
    }

    public class ReferenceData : FileData
    {
        public string Key = String.Empty;
        public string Date = String.Empty;
        public SQLite.eReferenceType Type;
        /// <summary>
        /// Each pair is a child path and its remark, the same shape SetReference takes.
        /// </summary>
        public KeyValuePair<string, string>[] Children;

        public override eDataType DataType
        {
            get { return eDataType.eReference; }
        }
    }

    public class RemoveData : FileData
    {
        public string Key = String.Empty;

        public override eDataType DataType
        {
            get { return eDataType.eRemove; }
        }
    }
}
