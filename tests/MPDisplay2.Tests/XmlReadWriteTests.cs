/*
 * Round-trips one setting through MPD2XmlReadWrite on a uniquely named temp file, reopening
 * between steps so each assertion sees only what the previous disposed instance left, and checks
 * that a missing file tolerates null values, removal and listing.
 */
using System;
using System.IO;
using Xunit;

namespace MPDisplay2.Tests
{
  public class XmlReadWriteTests
  {
    [Fact]
    public void ValueIsWrittenSavedReadBackAndRemoved()
    {
      string file = Path.Combine(Path.GetTempPath(), "mpdisplay2-settings-" + Guid.NewGuid() + ".xml");
      try
      {
        using (var settings = new MPD2XmlReadWrite(file))
          settings.SetValue("PLUGIN SETTINGS", "Skin", "Dark");
        // A fresh instance must read "Dark", so the test relies on disposal persisting the write.
        using (var settings = new MPD2XmlReadWrite(file))
        {
          Assert.Equal("Dark", settings.GetValueAsString("PLUGIN SETTINGS", "Skin", "Default"));
          settings.RemoveEntry("PLUGIN SETTINGS", "Skin");
        }
        using (var settings = new MPD2XmlReadWrite(file))
          Assert.Equal("Default", settings.GetValueAsString("PLUGIN SETTINGS", "Skin", "Default"));
      }
      finally
      {
        // Runs even when an assertion fails.
        File.Delete(file);
      }
    }

    [Fact]
    public void MissingFileRemovesNothingAndListsNoEntries()
    {
      string file = Path.Combine(Path.GetTempPath(), "mpdisplay2-missing-" + Guid.NewGuid() + ".xml");
      using (var settings = new MPD2XmlReadWrite(file))
      {
        // A null value and removing an absent entry must not throw.
        settings.SetValue("PLUGIN SETTINGS", "Skin", null);
        settings.RemoveEntry("PLUGIN SETTINGS", "Skin");
        Assert.Empty(settings.TestEntry("PLUGIN SETTINGS"));
        settings.SetValue("PLUGIN SETTINGS", "Skin", "Dark");
        // "Other" was never written, so it stays empty after "Skin" is set.
        Assert.Empty(settings.TestEntry("Other"));
      }
      File.Delete(file);
    }
  }
}
