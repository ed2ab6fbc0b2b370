using System;
using System.IO;
using SearchManager.ManageData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh folder for the run; the registry value SystemSetting points into it, which
/// also places both databases there.</summary>
static class TestFolder
{
    public static readonly string Dir = Create();

    static string Create()
    {
        string dir = Path.Combine(Path.GetTempPath(), "SearchManagerTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string errormsg;
        if (!SystemSetting.SetSystemSettingFilePath(Path.Combine(dir, "SystemSetting.xml"), out errormsg))
            throw new InvalidOperationException(errormsg);
        return dir;
    }

    public static string File(string name) => Path.Combine(Dir, name);
}
