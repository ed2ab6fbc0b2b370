/*
 * Runs a console walk-through of the SearchManager libraries on one folder argument. It saves a
 * settings file holding one folder pair, loads it back and prints the pairs. It then queues a
 * reference set and a thumbnail for a sample assembly, flushes the queue and reads both back
 * through a Database and an ImageCache, and ends by printing the licence status and the property
 * names. Exit code 2 means bad usage, 1 a failure and 0 success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SearchManager.Core;
using SearchManager.ManageData;
using SearchManagerDll;

// Usage: mono Example.exe FOLDER
// Keeps the settings file and both databases in FOLDER.
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example.exe FOLDER");
            return 2;
        }
        string folder = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(folder);
        string errormsg;
        // The path is set before Save and Load, so both of them use the file in FOLDER.
        SystemSetting.SetSystemSettingFilePath(Path.Combine(folder, "SystemSetting.xml"), out errormsg);

        var setting = new SystemSetting();
        setting.SearchManagerList.Add(new FOLDERPAIR { Name = "Parts", SrcFolder = Path.Combine(folder, "src"), WorkFolder = Path.Combine(folder, "work") });
        if (!SystemSetting.Save(setting, out errormsg))
            return Fail(errormsg);
        // A fresh instance is filled by Load, so the values printed come from the file and not
        // from the object just saved.
        var loaded = new SystemSetting();
        if (!SystemSetting.Load(ref loaded, out errormsg))
            return Fail(errormsg);
        foreach (FOLDERPAIR pair in loaded.SearchManagerList)
            Console.WriteLine("folder pair {0}: {1} -> {2} ({3})", pair.Name, pair.SrcFolder, pair.WorkFolder, loaded.AppMode);

        string assembly = Path.Combine(folder, "src", "top.sldasm");
        string date = "2024/05/01 10:00:00";
        Database.PutReference(assembly, date, SQLite.eReferenceType.eSWReference, new[]
        {
            new KeyValuePair<string, string>(Path.Combine(folder, "src", "part1.sldprt"), "bolt"),
            new KeyValuePair<string, string>(Path.Combine(folder, "src", "part2.sldprt"), "nut"),
        });
        ImageCache.PutThumbnail(assembly, date, 0, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
        // PutReference and PutThumbnail only queue their data, and UpdateNow writes it, so the
        // reads below must follow this call.
        if (!SQLite.UpdateNow())
            return Fail("the queue was not flushed");

        using (var database = new Database())
        {
            database.Create();
            foreach (var child in database.GetReferenceFiles(assembly, SQLite.eReferenceType.eSWReference, false))
                Console.WriteLine("child {0}: {1}", child.Key, child.Value);
        }
        using (var cache = new ImageCache())
        {
            cache.Create();
            // The date and type 0 must match those queued above, or the lookup finds nothing; the
            // four bytes print as 89-50-4E-47.
            Console.WriteLine("thumbnail: {0}", BitConverter.ToString(cache.GetThumbnail(assembly, date, 0)));
        }

        using (var license = new CheckLicense())
            Console.WriteLine("licence: status {0}, last date {1}, SearchManager licence {2}",
                license.Status, license.LastDate, license.HasSearchManagerLicense() ? "yes" : "no");

        using (var properties = new SystemProperty())
        {
            for (int i = 0; i < properties.GetCount(); i++)
                Console.WriteLine("property {0}", properties.GetCanonicalName(i));
            Console.WriteLine("default properties: {0}", string.Join(", ", properties.GetDefaultPropertys()));
        }
        return 0;
    }

    static int Fail(string message)
    {
        Console.Error.WriteLine(message);
        return 1;
    }
}
