/*
 * Holds the application's settings: folder pairs linking a reference folder to an optional work
 * folder, the search, exclude and link lists, property-name lists and flags. They are stored as
 * XML at a default per-user path, which a registry value can override. Load and Save resolve that
 * path, then retry the raw XML read or write up to five times. Load replaces the caller's instance
 * with the deserialized one, makes sure three property names are present and may derive AppMode
 * from the pairs. The path helpers map a path under either side of a pair to its counterpart,
 * converting mapped remote drives to UNC form and comparing case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SearchManager.Common;
using SearchManagerCore.Properties;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace SearchManager.ManageData
{
    /// <summary>
    /// A named pair of a reference folder and a work folder. WorkFolder may be empty or null, and
    /// InitAppMode treats such a pair as search-only. As a struct, each item read from
    /// SearchManagerList is a copy, so changing it does not change the list.
    /// </summary>
    public struct FOLDERPAIR {        
        public string Name;       // データの名前(エクスプローラの仮想フォルダで使用)   
        public string SrcFolder;  // 参照用フォルダ
        public string WorkFolder; // 作業用フォルダ

        /// <summary>
        /// Returns SrcFolder as stored unless Common.Path reports it as on a remote drive, in which
        /// case the UNC form is returned. GetFolderPath matches against this so that a mapped-drive
        /// spelling and a UNC spelling of the same target compare equal.
        /// </summary>
        public string SrcUNCDir
        {
            get
            {
                if (!Common.Path.IsRemoteDrive(SrcFolder))
                {
                    return SrcFolder;
                }

                // UNCパス取得
                return Common.Path.ConvertRemoteDriveToUNC(SrcFolder);
            }
        }
    }



    /// <summary>
    /// Public fields are what XmlSerializer reads and writes. On the lists, XmlElement writes each
    /// item as a repeated element directly under the root, with no wrapping element.
    /// </summary>
    public class SystemSetting
    {
        /// <summary>
        /// SrcとWorkのセットは、検索のみ
        /// </summary>
        public const string VERSION_ADD_APPMODE = "2.0.0.0";


        /// <summary>
        /// バージョン
        /// </summary>
        public string Version;

        /// <summary>
        /// 保全管理データリスト
        /// </summary>
        [XmlElement]
        public List<FOLDERPAIR> SearchManagerList = new List<FOLDERPAIR>();

        /// <summary>
        /// アプリの動作モード
        /// </summary>
        public eAppMode AppMode;
        /// <summary>
        /// 検索対象ファイルリスト
        /// </summary>
        [XmlElement]
        public List<string> FileSaerch = new List<string>();

        /// <summary>
        /// ※アプリ起動時に作業フォルダと方参照フォルダのリンク情報を保全フォルダにコピーする
        /// </summary>
        [XmlElement]
        public List<LINKEXT> FileLinkList = new List<LINKEXT>();

        public bool NotChangeTimeSWRef;
        [XmlElement]
        public List<string> FileExcList = new List<string>();
        public bool ShowCheckinComment;
        public bool ChangeReadOnlyCheckout;
        public bool ExcludeHiddenFile; //true:隠しファイル対象外
        public bool ExcludeSystemFile; //true:システムファイル対象外
        public DateTime MinSearchTime;  //スレッド間の最低探査時間


        [XmlElement]
        public List<string> OfficePropList = new List<string>();

        /// <summary>
        /// Office以外の外部プロパティリスト
        /// 拡張

        /// </summary>
        [XmlElement]
        public List<string> CsMgrPropList = new List<string>();

        /// <summary>
        /// Initialize does not reset this flag. Only CopyData, deserialization or direct assignment
        /// set it.
        /// </summary>
        public bool ExecSWReference;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SystemSetting()
        {
            // XmlSerializer creates objects through this parameterless constructor, so any element
            // missing from the XML keeps the default set here.
            Initialize();
        }


        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Locks the instance and also the folder list, so code that locks only
            // SearchManagerList is kept out while the list is cleared.
            lock (this)
            {
                // Stamps the running product version. A successful Load replaces the whole object,
                // so the version read from the file is the one that is compared later.
                this.Version = Application.ProductVersion;

                lock (this.SearchManagerList)
                {
                    this.SearchManagerList.Clear();
                }
                this.FileLinkList.Clear();
                this.FileExcList.Clear();
                this.FileSaerch.Clear();

                this.OfficePropList.Clear();
                this.CsMgrPropList.Clear();
                this.AppMode = eAppMode.eNone;
                this.NotChangeTimeSWRef = false;
                this.ShowCheckinComment = false;
                this.ChangeReadOnlyCheckout = true; // 既定では「作業用フォルダのコピー禁止」
                this.ExcludeHiddenFile = false;
                this.ExcludeSystemFile = false;
                // DateTime.Parse uses the current culture's rules to read this default.
                this.MinSearchTime = DateTime.Parse("1995/01/01");
            }
        }

        /// <summary>
        /// システム設定情報のコピー
        /// </summary>
        /// <param name="src"></param>
        public void CopyData(SystemSetting src)
        {
            // Clears everything first, so the AddRange calls below append to empty lists rather
            // than to leftover entries. This instance keeps its own list objects; only the items
            // are taken from src. The lists of src are read without any lock.
            Initialize();

            this.Version = src.Version;
            lock (this.SearchManagerList)
            {
                this.SearchManagerList.AddRange(src.SearchManagerList);
            }
            this.FileSaerch.AddRange(src.FileSaerch);
            this.FileLinkList.AddRange(src.FileLinkList);
            this.FileExcList.AddRange(src.FileExcList);
            this.OfficePropList.AddRange(src.OfficePropList);
            this.CsMgrPropList.AddRange(src.CsMgrPropList);
            this.AppMode = src.AppMode;
            this.NotChangeTimeSWRef = src.NotChangeTimeSWRef;
            this.ShowCheckinComment = src.ShowCheckinComment;
            this.ChangeReadOnlyCheckout = src.ChangeReadOnlyCheckout;
            this.ExcludeHiddenFile = src.ExcludeHiddenFile;
            this.ExcludeSystemFile = src.ExcludeSystemFile;
            this.MinSearchTime = src.MinSearchTime;
            this.ExecSWReference = src.ExecSWReference;
            return;
        }

        /// <summary>
        /// Order-sensitive comparison with case-sensitive string equality: the same pairs in
        /// swapped order, or "C:\a" against "c:\a", give false. Count is checked first, so lists of
        /// different lengths return false without the loop.
        /// </summary>
        public bool IsEqualSearchManagerFolderList(List<FOLDERPAIR> list)
        {
            if (list.Count != this.SearchManagerList.Count)
            {
                return false;
            }
            for (int i = 0; i < list.Count; i++)
            {
                FOLDERPAIR src1 = list[i];
                FOLDERPAIR src2 = this.SearchManagerList[i];
                if (src1.Name != src2.Name)
                {
                    return false;
                }
                if (src1.SrcFolder != src2.SrcFolder)
                {
                    return false;
                }
                if (src1.WorkFolder != src2.WorkFolder)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// フォルダペアの検証
        ///  ・参照用と作業用が階層関係にある場合は、階層関係に上下関係となるペアは禁止する
        ///  例１） 
        ///      pair[0].src  = c:\folder1
        ///      pair[0].work = c:\folder1\folder2
        ///      pair[1].src  = c:\
        ///      pair[1].work = c:\param1 
        ///      pair[1].src が pair[0].src の直上の階層なので禁止
        ///  例２）
        ///      pair[0].src  = c:\folder1
        ///      pair[0].work = c:\folder1\folder2
        ///      pair[1].src  = c:\folder1\folder2
        ///      pair[1].work = c:\param1 
        ///      pair[1].src は pair[0].work と同値なので禁止
        ///  例３）
        ///      pair[0].src  = c:\folder1
        ///      pair[0].work = c:\folder1\folder2
        ///      pair[1].src  = c:\folder1\folder2\folder3
        ///      pair[1].work = c:\param1 
        ///      pair[1].src は クローラー設定でoriginalよりも下位にあるので禁止                    
        /// </summary> 
        public static bool CheckSearchManagerFolderPath(string folderpath, List<FOLDERPAIR> folderpairs)
        {
            // Trailing backslashes are dropped, so "c:\a\" and "c:\a" are treated the same. The
            // function rejects folderpath when it equals either folder of a pair, is an ancestor
            // of one, or lies beneath one. Comparison is whole-path and case-insensitive, so
            // c:\folder11 passes against c:\folder1.
            folderpath = folderpath.TrimEnd('\\');
            foreach (FOLDERPAIR pair in folderpairs)
            {
                // c:\folder1がsrc の場合、folderpath == c:\folder1\file1は禁止
                // c:\folder1がwork の場合、folderpath == c:\folder1\file1は禁止
                // ↓チェックOKパターン
                // c:\folder1がsrc の場合、folderpath == c:\folder11
                // c:\folder1がwork の場合、folderpath == c:\folder11\old

                // サブフォルダは禁止
                for (string path = pair.SrcFolder; !string.IsNullOrEmpty(path); path = System.IO.Path.GetDirectoryName(path))
                {
                    // Trimming the loop variable here means the next GetDirectoryName call works
                    // on the trimmed value.
                    path = path.TrimEnd('\\');
                    if (string.Compare(folderpath, path, true) == 0)
                    {
                        return false;
                    }
                }
                // A null or empty WorkFolder skips this loop entirely.
                for (string path = pair.WorkFolder; !string.IsNullOrEmpty(path); path = System.IO.Path.GetDirectoryName(path))
                {
                    path = path.TrimEnd('\\');
                    if (string.Compare(folderpath, path, true) == 0)
                    {
                        return false;
                    }
                }
                // Walks up from folderpath itself. Example: folderpath c:\folder1\folder2\folder3
                // with SrcFolder c:\folder1 fails on the third step, at c:\folder1.
                for (string path = folderpath; !string.IsNullOrEmpty(path); path = System.IO.Path.GetDirectoryName(path))
                {
                    path = path.TrimEnd('\\');
                    if (string.Compare(path, pair.SrcFolder.TrimEnd('\\'), true) == 0)
                    {
                        return false;
                    }
                    // A null WorkFolder becomes null here. string.Compare ranks a non-null path
                    // above null, so the result is never 0 and there is no match.
                    if (string.Compare(path, pair.WorkFolder?.TrimEnd('\\'), true) == 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Pairs are tried in list order; within a pair the reference side is tested before the
        /// work side, and the first hit wins. Example: with src c:\src and work d:\work, the target
        /// c:\src\a\b.txt gives srcpath c:\src\a\b.txt and workpath d:\work\a\b.txt. If the matched
        /// pair has no work folder, workpath comes back "". Both outputs are "" when the method
        /// returns false.
        /// </summary>
        public bool GetFolderPath(string targetpath, out string srcpath, out string workpath)
        {
            srcpath = workpath = "";

            // When the target is on a mapped drive, srcpath or workpath echoes this UNC form, not
            // the caller's spelling.
            if (Common.Path.IsRemoteDrive(targetpath))
            {
                targetpath = Common.Path.ConvertRemoteDriveToUNC(targetpath);
            }
            foreach (FOLDERPAIR pair in SearchManagerList)
            {
                if (IsChildPath(pair.SrcUNCDir, targetpath))
                {
                    srcpath = targetpath;
                    workpath = getPairPath(targetpath, pair.SrcFolder, pair.WorkFolder);
                    srcpath = srcpath.TrimEnd('\\');
                    workpath = workpath.TrimEnd('\\');
                    return true;
                }
                // WorkFolder is passed unconverted because IsChildPath converts it itself.
                if (IsChildPath(pair.WorkFolder, targetpath))
                {
                    workpath = targetpath;
                    srcpath = getPairPath(targetpath, pair.WorkFolder, pair.SrcFolder);
                    srcpath = srcpath.TrimEnd('\\');
                    workpath = workpath.TrimEnd('\\');
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A plain case-insensitive prefix test, with no separator boundary and no UNC conversion.
        /// The first pair in list order wins, and "" is returned when no pair matches.
        /// </summary>
        public string GetRootName(string path)
        {
            foreach (FOLDERPAIR pair in this.SearchManagerList)
            {
                if (path.ToLower().IndexOf(pair.SrcFolder.ToLower()) == 0)
                {
                    return pair.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Exact, case-sensitive name match; the first match wins, and "" is returned when no pair
        /// has that name.
        /// </summary>
        public string GetSrcPath(string name)
        {
            foreach (FOLDERPAIR pair in this.SearchManagerList)
            {
                if (name == pair.Name)
                {
                    return pair.SrcFolder;
                }
            }
            return "";
        }


        /// <summary>
        /// オフィス文章のプロパティを初期化する
        /// リストに存在しない場合は、追加する
        /// </summary>
        /// <param name="propname"></param>
        public void InitProperty(string propname)
        {
            // Adds propname to CsMgrPropList only when no entry is exactly equal to it. Load and
            // Save call this on every run, and the list still ends up with one entry per name.
            foreach (string key in this.CsMgrPropList)
            {
                if (key == propname)
                {
                    return;
                }
            }
            this.CsMgrPropList.Add(propname);
            return;
        }

        /// <summary>
        /// The mode becomes eManage as soon as any pair has a non-empty WorkFolder; otherwise it is
        /// eSearchOnly, which includes an empty list.
        /// </summary>
        public void InitAppMode()
        {
            this.AppMode = eAppMode.eSearchOnly;
            foreach (FOLDERPAIR pair in this.SearchManagerList)
            {
                if (string.IsNullOrEmpty(pair.WorkFolder) == false)
                {
                    this.AppMode = eAppMode.eManage;
                    break;
                }
            }
        }



        #region システム情報のI/O
        /// <summary>
        /// システム設定ファイルの保存場所を求める
        /// </summary>
        /// <returns></returns>
        public static bool GetSystemSettingFilePath(out string filepath, out string errormsg)
        {
            // The default lies under LocalApplicationData. A non-empty string value named
            // SystemSetting in the user's registry key replaces it, while a missing key, a missing
            // value or a non-string value keeps the default. The method returns false only on an
            // exception, and filepath still holds the default then.
            errormsg = "";
            filepath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Zallevel\\SearchManager\\SystemSetting.xml";

            try
            {
                // 既定の設定情報を上書きする
                using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Zallevel\\SearchManager"))
                {
                    if (regkey == null)
                    {
                        return true;
                    }

                    string value = regkey.GetValue("SystemSetting") as string;
                    if (string.IsNullOrEmpty(value))
                    {
                        return true;
                    }
                    filepath = value;
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                errormsg = e.Message;
                return false;
            }
        }

        public static bool SetSystemSettingFilePath(string filepath, out string errormsg)
        {
            errormsg = "";

            try
            {
                // CreateSubKey opens the key or creates it, and writes the value that
                // GetSystemSettingFilePath reads back.
                using (RegistryKey regkey = Registry.CurrentUser.CreateSubKey("Software\\Zallevel\\SearchManager"))
                {
                    if (regkey == null)
                    {
                        return true;
                    }
                    regkey.SetValue("SystemSetting", filepath);
                    regkey.Close();
                }
                return true;

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                errormsg = e.Message;
                return false;
            }
        }

        // システム設定情報のロード
        // ・5回までリトライしながら、システム設定情報をロードする
        static public bool Load(string filepath, ref SystemSetting syssetting, out string errormsg)
        {
            errormsg = "";
            // Resets to defaults first, so if the file does not exist the caller receives a
            // default object. That object has AppMode eNone, and since the folder list is empty,
            // InitAppMode then sets eSearchOnly.
            syssetting.Initialize();


            try
            {
                // Only a failure recorded by Load_SystemSetting, a deserialization error, leads to
                // a retry. An exception from opening the file escapes Load_SystemSetting and ends
                // the loop at once through the catch below. The one-second sleep also follows the
                // fifth failure, so a full failure waits about five seconds.
                for (int retry = 0; retry < 5; retry++)
                {
                    // システム設定情報 Load
                    if (Load_SystemSetting(filepath, ref syssetting, out errormsg))
                    {
                        // The deserialized object may lack these names, so they are added after
                        // every successful read.
                        syssetting.InitProperty(Resources.SEARCHMGR_CHECKOUTPC);
                        syssetting.InitProperty(Resources.SEARCHMGR_CHECKOUTUSER);
                        syssetting.InitProperty(Resources.SEARCHMGR_COMMENT);
                        // Settings with no mode, or whose version is below VERSION_ADD_APPMODE,
                        // get a mode derived from the folder pairs. A plain version is compared as
                        // numbers, so 10.0.0.0 is above 2.0.0.0; any other text as a string.
                        System.Version version;
                        if ((syssetting.AppMode == eAppMode.eNone) ||
                            (System.Version.TryParse(syssetting.Version, out version) ?
                                version < new System.Version(VERSION_ADD_APPMODE) :
                                string.Compare(syssetting.Version, VERSION_ADD_APPMODE) < 0))
                        {
                            syssetting.InitAppMode();
                        }
                        return true;
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                errormsg = e.Message;
            }

            // On failure the required names are still added, but AppMode is not derived, so it
            // stays as Initialize left it unless a partial read changed it.
            syssetting.InitProperty(Resources.SEARCHMGR_CHECKOUTPC);
            syssetting.InitProperty(Resources.SEARCHMGR_CHECKOUTUSER);
            syssetting.InitProperty(Resources.SEARCHMGR_COMMENT);
            return false;

        }

        /// <summary>
        /// If the path lookup fails, syssetting is returned untouched, without even the Initialize
        /// reset.
        /// </summary>
        static public bool Load(ref SystemSetting syssetting, out string errormsg)
        {
            string syssettingfile;

            if (!SystemSetting.GetSystemSettingFilePath(out syssettingfile, out errormsg))
            {
                return false;
            }

            return SystemSetting.Load(syssettingfile, ref syssetting, out errormsg);
        }

        /// <summary>
        /// システム設定情報の保存
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="syssetting"></param>
        /// <param name="errormsg"></param>
        /// <returns></returns>
        static public bool Save(string filepath, SystemSetting syssetting, out string errormsg)
        {

            errormsg = "";
            // Mutates the caller's object: it stamps the writer's product version, which the next
            // Load compares with VERSION_ADD_APPMODE, and it ensures the three property names.
            syssetting.Version = Application.ProductVersion;

            syssetting.InitProperty(Resources.SEARCHMGR_CHECKOUTPC);
            syssetting.InitProperty(Resources.SEARCHMGR_CHECKOUTUSER);
            syssetting.InitProperty(Resources.SEARCHMGR_COMMENT);
            try
            {
                // As in Load, an exception thrown outside Save_SystemSetting's inner try, while
                // creating the directory, deleting the old file or opening the stream, skips the
                // remaining retries.
                for (int retry = 0; retry < 5; retry++)
                {
                    if (Save_SystemSetting(filepath, syssetting, out errormsg))
                    {
                        return true;
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                errormsg = e.Message;
            }
            return false;
        }

        static public bool Save(SystemSetting syssetting, out string errormsg)
        {
            string syssettingfile;

            if (!SystemSetting.GetSystemSettingFilePath(out syssettingfile, out errormsg))
            {
                return false;
            }

            return SystemSetting.Save(syssettingfile, syssetting, out errormsg);
        }

        /// <summary>
        /// システム設定情報のLoad
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="systemsetting"></param>
        /// <param name="errormsg"></param>
        /// <returns></returns>
        static public bool Load_SystemSetting(string filepath, ref SystemSetting systemsetting, out string errormsg)
        {

            errormsg = "";

            XmlSerializer sr = new XmlSerializer(typeof(SystemSetting));
            if (sr == null)
            {
                return true;
            }

            // A missing file counts as success and leaves systemsetting as the caller passed it.
            if (!System.IO.File.Exists(filepath))
            {
                return true;
            }

            // An exception from opening the file propagates to the caller rather than setting
            // errormsg. ReadWrite sharing allows the open while Save_SystemSetting holds the file
            // for writing.
            using (System.IO.FileStream fs = new System.IO.FileStream(filepath,
                                        System.IO.FileMode.Open,
                                        System.IO.FileAccess.Read,
                                        System.IO.FileShare.ReadWrite))
            {
                try
                {
                    // On success the ref parameter now points to a new object. Any other holder of
                    // the previous instance does not see the loaded data.
                    systemsetting = sr.Deserialize(fs) as SystemSetting;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                    errormsg = e.Message;
                }
                finally
                {
                    fs.Close();
                }
            }

            // Success means that no error message was recorded.
            return (string.IsNullOrEmpty(errormsg));
        }

        /// <summary>
        /// システム設定情報のSave
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="systemsetting"></param>
        /// <param name="errormsg"></param>
        /// <returns></returns>
        static public bool Save_SystemSetting(string filepath, SystemSetting systemsetting, out string errormsg)
        {

            errormsg = "";

            XmlSerializer sr = new XmlSerializer(typeof(SystemSetting));

            string dirpath = System.IO.Path.GetDirectoryName(filepath);
            if (!System.IO.Directory.Exists(dirpath))
            {
                // CreateDirectory creates every missing level of the path.
                System.IO.Directory.CreateDirectory(dirpath);
            }


            if (System.IO.File.Exists(filepath))
            {
                // The old file is removed before the new one is created. Because the writer shares
                // Read access, a Load running meanwhile can open the file, see incomplete XML,
                // fail to deserialize and retry after its pause.
                System.IO.File.Delete(filepath);
            }
            using (System.IO.FileStream fs = new System.IO.FileStream(filepath,
                                                  System.IO.FileMode.Create,
                                                  System.IO.FileAccess.Write,
                                                  System.IO.FileShare.Read))
            {
                try
                {
                    sr.Serialize(fs, systemsetting);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                    errormsg = e.Message;
                }
                finally
                {
                    fs.Close();
                }
            }
            return (string.IsNullOrEmpty(errormsg));
        }
        #endregion


        /// <summary>
        /// パス変換
        /// ・originalpathに含まれているtargetpathの相対パスと、
        ///   outputbasepathをConbineした結果を出力する。
        /// ・パスが包含関係にない場合は、string.Empthを返す
        ///   例）c:\worksource\aaa\bbb\ccc
        /// </summary>
        /// <param name="targetpath"></param>
        /// <param name="originalpath"></param>
        /// <param name="outputbasepath"></param>
        /// <returns></returns>
        protected string getPairPath(string targetpath, string originalpath, string outputbasepath)
        {
            // 出力先パスが未設定
            if (string.IsNullOrEmpty(outputbasepath))
            {
                return "";
            }

            // Target and original are put in UNC form so that mapped-drive and UNC spellings line
            // up; outputbasepath is used exactly as given.
            if (Common.Path.IsRemoteDrive(targetpath))
            {
                targetpath = Common.Path.ConvertRemoteDriveToUNC(targetpath);
            }

            if (Common.Path.IsRemoteDrive(originalpath))
            {
                originalpath = Common.Path.ConvertRemoteDriveToUNC(originalpath);
            }

            // Adding a final separator to both makes the prefix test whole-segment: c:\src\ is not
            // a prefix of c:\src2\. The target gets one too, so the result keeps a trailing
            // separator, which GetFolderPath trims.
            targetpath   = AddLastSeparator(targetpath);
            originalpath = AddLastSeparator(originalpath);


            // Case-insensitive prefix test. Example: target c:\worksource\aaa\bbb\ccc with
            // original c:\worksource and output d:\work leaves aaa\bbb\ccc\, giving
            // d:\work\aaa\bbb\ccc\. If the target is the original folder itself, the remainder is
            // empty and the result is just the output base.
            int index = targetpath.ToLower().IndexOf(originalpath.ToLower());
            if (index != 0)
            {
                return "";
            }

            return System.IO.Path.Combine(outputbasepath, targetpath.Substring(originalpath.Length));
        }


        /// <summary>
        /// True when check_path equals folderpath or lies anywhere below it. Both are lowercased
        /// and end in exactly one backslash before the prefix test, so c:\folder2 does not count as
        /// under c:\folder. An empty or null argument gives false.
        /// </summary>
        protected static bool IsChildPath(string folderpath, string check_path)
        {
            if (string.IsNullOrEmpty(folderpath) || string.IsNullOrEmpty(check_path))
            {
                return false;
            }

            if (Common.Path.IsRemoteDrive(folderpath))
            {
                folderpath = Common.Path.ConvertRemoteDriveToUNC(folderpath);
            }

            if (Common.Path.IsRemoteDrive(check_path))
            {
                check_path = Common.Path.ConvertRemoteDriveToUNC(check_path);
            }

            // c:\folder
            // c:\folder\
            // c:\folder\aa.txt
            folderpath = folderpath.ToLower().TrimEnd('\\') + "\\";
            check_path = check_path.ToLower().TrimEnd('\\') + "\\";
            return check_path.IndexOf(folderpath) == 0;
        }

        /// <summary>
        /// 対象パスの最後に'\'を付与した文字列を返す
        /// 常に付与するため、pathにファイル名のみを渡した場合は使用不可
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected static string AddLastSeparator(string path)
        {
            // Removes every trailing DirectorySeparatorChar before adding one, so "c:\a\\" becomes
            // "c:\a\". Only that character is handled, not the alternate separator.
            return path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
