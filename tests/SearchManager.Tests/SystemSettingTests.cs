/*
 * Tests for SystemSetting: saving and loading the XML settings file through the path TestFolder
 * registers, defaults after a missing or broken file, deriving the app mode of files from older
 * versions, and lookups over the folder pairs. Every test writes into TestFolder's run folder, and
 * the assembly runs tests one at a time because that folder and the registered path are shared.
 * Pair builds the FOLDERPAIR entries used throughout.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SearchManager.ManageData;
using Xunit;

public class SystemSettingTests
{
    static FOLDERPAIR Pair(string name, string src, string work) =>
        new FOLDERPAIR { Name = name, SrcFolder = src, WorkFolder = work };

    /// <summary>
    /// The names CsMgrPropList is expected to hold, in this order, after any load: good file,
    /// missing file or broken file.
    /// </summary>
    static readonly string[] BuiltInNames = { "CheckOutPC", "CheckOutUser", "Comment" };

    [Fact]
    public void SaveAndLoadThroughTheRegisteredPath()
    {
        string path, errormsg;
        // The path is the value TestFolder registered before any test ran, so it points into the
        // run folder.
        Assert.True(SystemSetting.GetSystemSettingFilePath(out path, out errormsg));
        Assert.Equal(TestFolder.File("SystemSetting.xml"), path);

        var saved = new SystemSetting();
        saved.SearchManagerList.Add(Pair("Parts", "/data/src", "/data/work"));
        saved.AppMode = eAppMode.eManage;
        saved.FileSaerch.Add(".sldprt");
        saved.ChangeReadOnlyCheckout = false;
        saved.ExecSWReference = true;
        // errormsg is passed as the assertion message so a failure shows why saving failed.
        Assert.True(SystemSetting.Save(saved, out errormsg), errormsg);

        var loaded = new SystemSetting();
        Assert.True(SystemSetting.Load(ref loaded, out errormsg), errormsg);
        // The file records the product version; LoadSetsTheAppModeOfOlderFiles rewrites this
        // element to pose as an older file.
        Assert.Equal(Application.ProductVersion, loaded.Version);
        Assert.True(loaded.IsEqualSearchManagerFolderList(saved.SearchManagerList));
        Assert.Equal(eAppMode.eManage, loaded.AppMode);
        Assert.Equal(new[] { ".sldprt" }, loaded.FileSaerch);
        // CsMgrPropList was never filled before saving, yet it loads with the built-in names.
        Assert.Equal(BuiltInNames, loaded.CsMgrPropList);

        var copy = new SystemSetting();
        copy.FileSaerch.Add(".old");
        // CopyData replaces rather than merges: the ".old" entry is gone afterwards, and both
        // boolean flags are copied too.
        copy.CopyData(loaded);
        Assert.True(copy.IsEqualSearchManagerFolderList(saved.SearchManagerList));
        Assert.Equal(new[] { ".sldprt" }, copy.FileSaerch);
        Assert.False(copy.ChangeReadOnlyCheckout);
        Assert.True(copy.ExecSWReference);
    }

    [Fact]
    public void MissingFileLoadsDefaultsWithTheBuiltInNames()
    {
        var setting = new SystemSetting();
        setting.SearchManagerList.Add(Pair("x", "/x", ""));
        string errormsg;
        // A missing file counts as success: the setting is reset to defaults, dropping the pair
        // added above, and the mode becomes search-only.
        Assert.True(SystemSetting.Load(TestFolder.File("none.xml"), ref setting, out errormsg));
        Assert.Empty(setting.SearchManagerList);
        Assert.Equal(eAppMode.eSearchOnly, setting.AppMode);
        Assert.Equal(BuiltInNames, setting.CsMgrPropList);
    }

    [Fact]
    public void BrokenFileFailsAfterRetriesAndKeepsDefaults()
    {
        string file = TestFolder.File("broken.xml");
        // The XML is cut off after an opening tag so that parsing fails.
        File.WriteAllText(file, "<SystemSetting><Version>");
        var setting = new SystemSetting();
        setting.FileSaerch.Add(".x");
        string errormsg;
        // Load reports failure with a message but still leaves the setting reset: the ".x" entry
        // is gone and the built-in names are present.
        Assert.False(SystemSetting.Load(file, ref setting, out errormsg));
        Assert.NotEmpty(errormsg);
        Assert.Empty(setting.FileSaerch);
        Assert.Equal(BuiltInNames, setting.CsMgrPropList);
    }

    [Fact]
    public void SaveFailsWhenItsFolderCannotBeMade()
    {
        // A plain file named blocker stands where a folder is needed, so creating blocker/sub
        // fails and Save returns false with a message instead of throwing.
        string blocker = TestFolder.File("blocker");
        File.WriteAllText(blocker, "");
        string errormsg;
        Assert.False(SystemSetting.Save(System.IO.Path.Combine(blocker, "sub", "s.xml"), new SystemSetting(), out errormsg));
        Assert.NotEmpty(errormsg);
    }

    [Theory]
    [InlineData("1.5.0.0", eAppMode.eSearchOnly, eAppMode.eManage)]   // older file: mode from the pairs
    [InlineData("2.1.0.0", eAppMode.eNone, eAppMode.eManage)]         // no mode: mode from the pairs
    [InlineData("2.1.0.0", eAppMode.eSearchOnly, eAppMode.eSearchOnly)] // kept
    public void LoadSetsTheAppModeOfOlderFiles(string version, eAppMode stored, eAppMode expected)
    {
        string file = TestFolder.File("mode.xml");
        var setting = new SystemSetting();
        setting.SearchManagerList.Add(Pair("p", "/m/src", "/m/work"));
        setting.AppMode = stored;
        string errormsg;
        Assert.True(SystemSetting.Save(file, setting, out errormsg));
        // The closing "<" in the search text keeps the match to the whole Version element value
        // before it is swapped for the test's version.
        File.WriteAllText(file, File.ReadAllText(file).Replace("<Version>" + setting.Version + "<", "<Version>" + version + "<"));

        var loaded = new SystemSetting();
        Assert.True(SystemSetting.Load(file, ref loaded, out errormsg));
        Assert.Equal(version, loaded.Version);
        Assert.Equal(expected, loaded.AppMode);
    }

    [Fact]
    public void FolderListsDifferInOrderOrLength()
    {
        var setting = new SystemSetting();
        setting.SearchManagerList.Add(Pair("a", "/a", ""));
        setting.SearchManagerList.Add(Pair("b", "/b", ""));
        // Order matters: the same two pairs reversed compare unequal, and so does a shorter list.
        Assert.False(setting.IsEqualSearchManagerFolderList(new List<FOLDERPAIR> { Pair("b", "/b", ""), Pair("a", "/a", "") }));
        Assert.False(setting.IsEqualSearchManagerFolderList(new List<FOLDERPAIR> { Pair("a", "/a", "") }));
    }

    [Theory]
    [InlineData("/w/src", false)]        // a paired source folder
    [InlineData("/W/WORK", false)]       // a paired work folder, in other case
    [InlineData("/w", false)]            // above a paired folder
    [InlineData("/w/src/sub", false)]    // below a paired folder
    [InlineData("/w/src2", true)]        // only a common prefix
    public void CheckSearchManagerFolderPath(string folder, bool allowed)
    {
        // The second pair is search-only: its work folder stays null when loaded from a file.
        var pairs = new List<FOLDERPAIR> { Pair("p", "/w/src", "/w/work"), Pair("s", "/s", null) };
        // Worked case: "/w/src2" starts with "/w/src" as text but is not inside it, so it is
        // allowed; equal folders in any case, and folders above or below a paired one, are
        // refused. The null work folder does not make the check throw.
        Assert.Equal(allowed, SystemSetting.CheckSearchManagerFolderPath(folder, pairs));
    }

    [Fact]
    public void MapsBetweenSourceAndWorkFolders()
    {
        var setting = new SystemSetting();
        setting.SearchManagerList.Add(Pair("Parts", "/p/src", "/p/work"));
        setting.SearchManagerList.Add(Pair("Lib", "/l/src", ""));
        string src, work;

        Assert.True(setting.GetFolderPath("/p/src", out src, out work));
        Assert.Equal(("/p/src", "/p/work"), (src, work));
        // Given a work folder, GetFolderPath returns the pair's source folder but echoes the work
        // path as passed, here in upper case.
        Assert.True(setting.GetFolderPath("/P/WORK", out src, out work));
        Assert.Equal(("/p/src", "/P/WORK"), (src, work));
        Assert.True(setting.GetFolderPath("/l/src", out src, out work));
        Assert.Equal(("/l/src", ""), (src, work));
        // No match returns false with both outputs set to empty strings, not null.
        Assert.False(setting.GetFolderPath("/q", out src, out work));
        Assert.Equal(("", ""), (src, work));

        // GetRootName matches the file's folder ignoring case, while GetSrcPath compares the pair
        // name with case, so "lib" finds nothing.
        Assert.Equal("Parts", setting.GetRootName("/P/SRC/a.sldprt"));
        Assert.Equal("", setting.GetRootName("/q/a.sldprt"));
        Assert.Equal("/l/src", setting.GetSrcPath("Lib"));
        Assert.Equal("", setting.GetSrcPath("lib"));

        // With the "Parts" pair, which has a work folder, the mode is eManage; with only "Lib"
        // left, whose work folder is empty, it becomes eSearchOnly.
        setting.InitAppMode();
        Assert.Equal(eAppMode.eManage, setting.AppMode);
        setting.SearchManagerList.RemoveAt(0);
        setting.InitAppMode();
        Assert.Equal(eAppMode.eSearchOnly, setting.AppMode);
    }

    [Fact]
    public void LocalPathsStayAsTheyAre()
    {
        // A path without a drive letter, or an empty one, is not a remote drive, so conversion
        // returns it unchanged and SrcUNCDir equals SrcFolder.
        Assert.False(SearchManager.Common.Path.IsRemoteDrive("/data/src"));
        Assert.False(SearchManager.Common.Path.IsRemoteDrive(""));
        Assert.Equal("/data/src/a.sldprt", SearchManager.Common.Path.ConvertRemoteDriveToUNC("/data/src/a.sldprt"));
        Assert.Equal("/data/src", Pair("p", "/data/src", "").SrcUNCDir);
    }
}
