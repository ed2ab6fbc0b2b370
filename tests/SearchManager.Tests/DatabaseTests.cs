/*
 * Checks the SearchManager reference database and image cache through xUnit. The static Put calls
 * only queue work, which SQLite.UpdateNow or the background timer writes out, while Set, Get, Has,
 * Remove and Clear act directly on an opened instance. Every test uses the same storage under
 * TestFolder, so each one keeps to its own path prefix (/r, /s, /e, /i, /h, /d, /t) and its rows
 * never meet another test's. Reads must match the fixed Date, because a different date counts as
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SearchManager.Core;
using Xunit;

public class DatabaseTests
{
    const SQLite.eReferenceType Ref = SQLite.eReferenceType.eSWReference;
    const string Date = "2024/05/01 10:00:00";

    static KeyValuePair<string, string> Child(string path, string remark) => new KeyValuePair<string, string>(path, remark);

    /// <summary>
    /// Opens a Database and fails the test with its LastErrorMessage if Create returns false; the
    /// caller owns the instance and disposes it with using.
    /// </summary>
    static Database OpenDatabase()
    {
        Assert.NotNull(TestFolder.Dir);
        var database = new Database();
        Assert.True(database.Create(), database.LastErrorMessage);
        return database;
    }

    static ImageCache OpenCache()
    {
        Assert.NotNull(TestFolder.Dir);
        var cache = new ImageCache();
        Assert.True(cache.Create(), cache.LastErrorMessage);
        return cache;
    }

    [Fact]
    public void QueuedReferenceIsStoredByUpdateNow()
    {
        Assert.NotNull(TestFolder.Dir);
        Database.PutReference("/r/asm", Date, Ref, new[] { Child("/r/part1", "first"), Child("/r/part2", "") });
        Assert.True(SQLite.UpdateNow());

        using (var database = OpenDatabase())
        {
            Assert.Equal(new Dictionary<string, string> { { "/r/part1", "first" }, { "/r/part2", "" } },
                database.GetReferenceFiles("/r/asm", Ref, false));
            // With true, the lookup runs from child to parent and returns the parent with the
            // child's remark; the uppercase /R/PART1 still finds /r/part1, so path matching
            // ignores case.
            Assert.Equal(new Dictionary<string, string> { { "/r/asm", "first" } },
                database.GetReferenceFiles("/R/PART1", Ref, true));
            // Links are kept apart by reference type, so the same assembly has none of type
            // eSWHyperlink.
            Assert.Empty(database.GetReferenceFiles("/r/asm", SQLite.eReferenceType.eSWHyperlink, false));
            Assert.True(database.HasMaster("/r/asm", Date));
            Assert.False(database.HasMaster("/r/asm", "2024/05/02 00:00:00"));
        }
    }

    [Fact]
    public void SetReferenceReplacesTheLinksOfItsType()
    {
        using (var database = OpenDatabase())
        {
            Assert.True(database.SetReference("/s/asm", Date, Ref, new[] { Child("/s/old", "") }));
            Assert.True(database.SetReference("/s/asm", Date, SQLite.eReferenceType.eSWHyperlink, new[] { Child("/s/link", "") }));
            // Rewriting type Ref drops /s/old but leaves the eSWHyperlink entry from the line
            // before untouched.
            Assert.True(database.SetReference("/s/asm", Date, Ref, new[] { Child("/s/new", "n") }));
            Assert.Equal(new[] { "/s/new" }, database.GetReferenceFiles("/s/asm", Ref, false).Keys);
            Assert.Equal(new[] { "/s/link" }, database.GetReferenceFiles("/s/asm", SQLite.eReferenceType.eSWHyperlink, false).Keys);
        }
    }

    [Fact]
    public void EmptyInputIsRejected()
    {
        using (var database = OpenDatabase())
        using (var cache = OpenCache())
        {
            // Each call below passes one empty or out-of-range argument (an empty path or date,
            // null children or image, thumbnail type -1) and must return false.
            Assert.False(database.SetReference("", Date, Ref, new KeyValuePair<string, string>[0]));
            Assert.False(database.SetReference("/e/asm", Date, Ref, null));
            Assert.False(database.SetReference(TestFolder.File("missing.sldasm"), "", Ref, new KeyValuePair<string, string>[0]));
            Assert.False(database.Remove(""));
            Assert.False(cache.SetIcon("", Date, new byte[1]));
            Assert.False(cache.SetIcon(".e", "", new byte[1]));
            Assert.False(cache.SetThumbnail("/e/a", Date, -1, new byte[1]));
            Assert.False(cache.SetThumbnail("/e/a", Date, 0, null));
            Assert.False(cache.Remove(""));
        }
        // A Database on which Create was never called returns an empty result instead of throwing.
        using (var closed = new Database())
            Assert.Empty(closed.GetReferenceFiles("/r/asm", Ref, false));
    }

    [Fact]
    public void QueuedImagesAreCached()
    {
        ImageCache.PutIcon(".sldprt", Date, new byte[] { 1 });
        for (int type = 0; type < 3; type++)
            ImageCache.PutThumbnail("/i/part", Date, type, new byte[] { (byte)(10 + type) });
        Assert.True(SQLite.UpdateNow());

        using (var cache = OpenCache())
        {
            // Icons are keyed by extension without regard to case, so .SLDPRT finds the queued
            // .sldprt icon; SetIcon then overwrites it.
            Assert.Equal(new byte[] { 1 }, cache.GetIcon(".SLDPRT"));
            Assert.True(cache.SetIcon(".sldprt", Date, new byte[] { 2 }));
            Assert.Equal(new byte[] { 2 }, cache.GetIcon(".sldprt"));
            // Type 1 was queued with byte 10 + 1 = 11, and the same path under another date gives
            // null.
            Assert.Equal(new byte[] { 11 }, cache.GetThumbnail("/i/part", Date, 1));
            Assert.Null(cache.GetThumbnail("/i/part", "2024/06/01 00:00:00", 1));
            Assert.True(cache.HasThumbnail("/i/part", Date));

            cache.ClearIcon();
            Assert.Null(cache.GetIcon(".sldprt"));
            cache.ClearThumbnail();
            Assert.False(cache.HasThumbnail("/i/part", Date));
        }
    }

    [Fact]
    public void HasThumbnailNeedsAllThreeTypes()
    {
        using (var cache = OpenCache())
        {
            Assert.True(cache.SetThumbnail("/h/part", Date, 0, new byte[1]));
            Assert.True(cache.SetThumbnail("/h/part", Date, 1, new byte[1]));
            // HasThumbnail turns true only once all three types, 0, 1 and 2, are stored.
            Assert.False(cache.HasThumbnail("/h/part", Date));
            Assert.True(cache.SetThumbnail("/h/part", Date, 2, new byte[1]));
            Assert.True(cache.HasThumbnail("/h/part", Date));
        }
    }

    [Fact]
    public void QueuedRemovalClearsBothDatabases()
    {
        Database.PutReference("/d/asm", Date, Ref, new[] { Child("/d/part", "") });
        for (int type = 0; type < 3; type++)
            ImageCache.PutThumbnail("/d/asm", Date, type, new byte[1]);
        Assert.True(SQLite.UpdateNow());

        // The removal is queued, so it needs its own UpdateNow; it clears the master row, the
        // child link (the reverse lookup of /d/part comes back empty) and the thumbnails in the
        // cache.
        Database.PutRemove("/d/asm");
        Assert.True(SQLite.UpdateNow());
        using (var database = OpenDatabase())
        using (var cache = OpenCache())
        {
            Assert.False(database.HasMaster("/d/asm", Date));
            Assert.Empty(database.GetReferenceFiles("/d/part", Ref, true));
            Assert.False(cache.HasThumbnail("/d/asm", Date));
        }
    }

    [Fact]
    public void TimerFlushesTheQueue()
    {
        Assert.NotNull(TestFolder.Dir);
        Database.PutReference("/t/asm", Date, Ref, new[] { Child("/t/part", "") });
        SQLite.StartTimer();
        try
        {
            using (var database = OpenDatabase())
            {
                var watch = Stopwatch.StartNew();
                // There is no UpdateNow here, because the timer must flush the queue; the loop
                // polls every 50 ms for at most 10 seconds.
                while (!database.HasMaster("/t/asm", Date) && watch.Elapsed < TimeSpan.FromSeconds(10))
                    Thread.Sleep(50);
                Assert.True(database.HasMaster("/t/asm", Date));
            }
        }
        finally
        {
            // The timer is stopped in finally, so it does not keep running into other tests when
            // an assert fails.
            SQLite.StopTimer();
        }
    }
}
