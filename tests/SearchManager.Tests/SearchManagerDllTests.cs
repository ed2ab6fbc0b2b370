/*
 * Tests for the SearchManagerDll wrapper classes: a licence checker whose answers and default
 * values change after Dispose, a list of viewable property names whose default list is handed out
 * as one shared instance, and native property objects reached through pointers and Module1
 * helpers. The native object from CreateObject is released with DeleteSystemProperty in a finally
 * block, so it is freed even when an assertion throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SearchManagerDll;
using Xunit;

public unsafe class SearchManagerDllTests
{
    [Fact]
    public void LicenceCheckRefusesWithoutALicence()
    {
        var license = new CheckLicense();
        // The test expects loading to fail here, and each Has...License check to answer false
        // after it.
        Assert.False(license.LoadLicenseData());
        Assert.False(license.HasSearchManagerLicense());
        Assert.False(license.HasCADSUPERLicense());
        Assert.False(license.HasCSWLicense());
        // Nothing was loaded, so the limit and the date read as zero.
        Assert.Equal(0, license.Status);
        Assert.Equal("0000/00/00", license.LastDate);
        Assert.Equal("0", license.SerialNumber);
        Assert.Equal("0.00", license.Version);

        // Dispose is called twice to show a second call does not throw; afterwards the object
        // still answers, but with -1 and empty strings in place of the zero values read before.
        license.Dispose();
        license.Dispose();
        Assert.False(license.LoadLicenseData());
        Assert.False(license.HasSearchManagerLicense());
        Assert.Equal(-1, license.Status);
        Assert.Equal("", license.LastDate);
        Assert.Equal("", license.SerialNumber);
    }

    [Fact]
    public void SystemPropertyListsTheViewableNames()
    {
        var properties = new SystemProperty();
        var names = new List<string>();
        // Valid indexes run from 0 to GetCount() - 1; the index GetCount() itself throws, as
        // asserted below.
        for (int i = 0; i < properties.GetCount(); i++)
            names.Add(properties.GetCanonicalName(i));
        Assert.Equal(new[] { "System.Title", "System.Size", "System.Author" }, names);
        Assert.Throws<ArgumentOutOfRangeException>(() => properties.GetCanonicalName(properties.GetCount()));

        List<string> defaults = properties.GetDefaultPropertys();
        Assert.Equal(new[] { "System.Title", "System.Size" }, defaults);
        // Adding to the returned list and then getting the same instance back shows
        // GetDefaultPropertys returns its stored list, so a caller's change alters it.
        defaults.Add("System.Added");
        Assert.Same(defaults, properties.GetDefaultPropertys());

        properties.Dispose();
        properties.Dispose();
    }

    [Fact]
    public void NativeObjectFindsStoredDescriptions()
    {
        var listed = new List<string>();
        var excluded = new Hashtable();
        // CreateObject fills the excluded table passed in; the thumbnail cache id lands there, yet
        // HasProperty still finds it, so exclusion does not remove the description from the
        // object.
        CCsSystemProperty* pObject = SystemProperty.CreateObject(listed, excluded, new List<string>());
        try
        {
            Assert.Equal(new[] { "System.ThumbnailCacheId" }, excluded.Keys);
            Assert.True(Module1.HasAnyProperty(pObject));
            // fixed pins the strings so their char pointers stay valid for the native calls inside
            // this block.
            fixed (char* size = "System.Size", title = "System.Title", hidden = "System.ThumbnailCacheId", unknown = "System.Unknown")
            {
                Assert.True(Module1.HasProperty(pObject, size));
                Assert.True(Module1.HasProperty(pObject, hidden));
                Assert.False(Module1.HasProperty(pObject, unknown));
                Assert.Equal(PROPDESC_DISPLAYTYPE.PDDT_NUMBER, Module1.GetDisplayType(pObject, size));
                Assert.Equal(PROPDESC_DISPLAYTYPE.PDDT_STRING, Module1.GetDisplayType(pObject, title));

                // IsNumeric takes the XP pointer type, so the same object is reinterpreted through
                // a cast rather than converted.
                var pXP = (CCsSystemPropertyXP*)pObject;
                Assert.True(Module1.IsNumeric(pXP, size));
                Assert.False(Module1.IsNumeric(pXP, title));   // a string type
                Assert.False(Module1.IsNumeric(pXP, unknown)); // VT_EMPTY
            }
        }
        finally
        {
            Module1.DeleteSystemProperty(pObject);
        }
    }
}
