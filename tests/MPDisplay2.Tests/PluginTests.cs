using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MediaPortal;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MPDisplay2.Controls;
using MPDisplay2.MPDisplay2GUI;
using Xunit;
using Action = MediaPortal.GUI.Library.Action;
using static MPDisplay2.Tests.PluginFixture;

namespace MPDisplay2.Tests
{
  /// <summary>
  /// The plugin as the host runs it: started once through IPlugin, driven by the stand-in host's
  /// commands, and stopped by the last test.
  /// </summary>
  [TestCaseOrderer("MPDisplay2.Tests.PluginTestOrderer", "MPDisplay2.Tests")]
  public class PluginTests : IClassFixture<PluginFixture>
  {
    /// <summary>
    /// Kept only for the last test, which stops the shared plugin and looks at its GUI thread.
    /// </summary>
    private readonly PluginFixture fixture;

    public PluginTests(PluginFixture fixture)
    {
      this.fixture = fixture;
      // Because xUnit makes a new instance for every test, this Reset runs before each test, not
      // once.
      Reset();
    }

    [Fact]
    public void StartLogsClosesSplashAndShowsHomeWindow()
    {
      string log = File.ReadAllText(Config.GetFile(Config.Dir.Log, "MPDisplay2.log"));
      // The start line has to be the very first line of the log file.
      Assert.Contains(": MPDisplay2 (" + MPD2Plugin.Version + ") Starting", log.Split('\n')[0]);
      // The splash closes on its own thread, so the test polls until it is hidden before it looks
      // at the main form.
      WaitFor(() => !MPD2Plugin.splashscreen.Visible);
      Assert.True(OnUI(() => GUIBase.GUIBaseRef.Visible));
      Assert.Equal("Home", OnUI(() => MPD2Utils.GetCurretWindow().Name));
    }

    // Here, as the plugin's start points the log at the host's log folder.
    [Fact]
    public void ThreadsLoggingAtOnceEachWriteTheirLine()
    {
      string logFile = MPD2Log.LogFile;
      // A fresh temp file means the count below covers only this test's lines; finally deletes it
      // and restores the plugin's log file.
      MPD2Log.LogFile = Path.Combine(Path.GetTempPath(), "mpdisplay2-log-" + Guid.NewGuid() + ".log");
      try
      {
        // There are 400 writes from up to 8 threads at once; a lost write, or two lines merged
        // into one, would leave fewer than 400 lines holding "[Info]".
        Parallel.For(0, 400, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i => MPD2Log.Info("line " + i));
        Assert.Equal(400, File.ReadAllLines(MPD2Log.LogFile).Count(l => l.Contains("[Info]")));
      }
      finally
      {
        File.Delete(MPD2Log.LogFile);
        MPD2Log.LogFile = logFile;
      }
    }

    [Fact]
    public void ButtonPressAnimatesThenSendsItsActionAndIsBackAtItsSize()
    {
      Control select = SkinControl(0, "Control5");
      // The bounds are taken before the press, so they can be compared once the press animation is
      // over.
      var bounds = OnUI(() => select.Bounds);
      var actions = ActionsDuring(sent =>
      {
        Press(select, 10, 10);
        // Nothing is sent right after the press; the action comes later, after the animation, and
        // WaitFor polls for it.
        Assert.Empty(sent);
        WaitFor(() => sent.Count > 0);
      });
      Assert.Equal(Action.ActionType.ACTION_SELECT_ITEM, Assert.Single(actions));
      // After the animation the control must be back at exactly its starting bounds.
      Assert.Equal(bounds, OnUI(() => select.Bounds));
    }

    [Fact]
    public void PlaybackSwitchesToThePlayerWindowAndStopSwitchesBack()
    {
      // The plugin must answer music playback by switching from home (0) to the player window (1).
      Host.Execute("play music song.mp3");
      WaitForWindow(1);
      Assert.False(OnUI(() => MPD2Utils.GetWindowByID(0).Visible));
      Assert.Empty(OnUI(() => GUIBase.GUIBaseRef.Controls.OfType<PictureBox>().ToList()));

      Host.Execute("stop");
      WaitForWindow(0);
      Assert.False(OnUI(() => MPD2Utils.GetWindowByID(1).Visible));
    }

    [Fact]
    public void StoppingPlaybackTakesPlayerWindowsOutOfTheHistory()
    {
      Host.Execute("play music song.mp3");
      WaitForWindow(1);
      // With fullscreen on, video is expected to go to window 2.
      Host.Execute("fullscreen on");
      // The stub's Play stops the music first, so the plugin sees a stop between the two starts,
      // and the history must still end with home and then the music window.
      Host.Execute("play video film.mkv");
      WaitForWindow(2);
      Assert.Equal(new[] { 0, 1 }, OnUI(() => MPD2Utils.PrevWindowList.Skip(MPD2Utils.PrevWindowList.Count - 2).ToArray()));

      Host.Execute("stop");
      // After stop, neither player window, 1 or 2, may stay in the history.
      Assert.DoesNotContain(OnUI(() => MPD2Utils.PrevWindowList.ToList()), id => id == 1 || id == 2);
    }

    [Fact]
    public void SkinDialogFollowsTheHostDialog()
    {
      // The skin's dialog with DialogID 10 is the one expected to follow host dialog 2002.
      Control dialog = OnUI(() => GUIBase.GUIBaseRef.Controls.OfType<MPD2_Dialog>().Single(d => d.DialogID == 10));
      // The stub only records the dialog id and raises no event, so the plugin has to notice it by
      // polling, and the test waits for that.
      Host.Execute("dialog 2002");
      WaitFor(() => OnUI(() => dialog.Visible));
      Host.Execute("dialog close");
      WaitFor(() => OnUI(() => !dialog.Visible));
      // Closing the dialog must leave the home window showing again.
      Assert.True(OnUI(() => MPD2Utils.GetWindowByID(0).Visible));
    }

    [Fact]
    public void RecordingRuleFollowsTheTvServer()
    {
      Control recording = SkinControl(0, "Control8");
      Host.Execute("record on");
      // The recording control has to appear and then disappear again, each time after its own
      // wait.
      WaitFor(() => OnUI(() => recording.Visible));
      Host.Execute("record off");
      WaitFor(() => OnUI(() => !recording.Visible));
    }

    /// <summary>The home window's list, filled with the 40 songs of the host's list window.</summary>
    private static MPD2_ListControl HomeListOfFortySongs()
    {
      MPD2_ListControl list = (MPD2_ListControl)SkinControl(0, "Control2");
      // Fills facade 501 with "Song 1" to "Song 40"; the list follows it once window 501 is
      // active.
      Host.Execute("facade 501 " + string.Join(";", Enumerable.Range(1, 40).Select(i => "Song " + i)));
      Host.Execute("window 501");
      WaitFor(() => OnUI(() => list.Count == 40));
      return list;
    }

    [Fact]
    public void ListFirstRowStaysInRangeWhenRebuiltShorter()
    {
      MPD2_ListControl list = HomeListOfFortySongs();
      // Selecting index 39, the last row, must scroll the list so that its first visible row moves
      // past 0.
      GUIControl.SelectItemControl(501, 50, 39);
      WaitFor(() => OnUI(() => list.FirstVisibleIndex > 0));

      // The rebuilt list has 3 rows. A first row left over from the 40-row list would point past
      // them, so it must drop back to 0.
      Host.Execute("buttons 35 Play;Shuffle;Repeat");
      Host.Execute("window 35");
      WaitFor(() => OnUI(() => list.Count == 3));
      Assert.Equal(0, OnUI(() => list.FirstVisibleIndex));
    }

    [Fact]
    public void PressOnTheVolumeBarSetsTheHostVolume()
    {
      // Setting the volume to 10 first means that 75 can only come from the press.
      Host.Execute("volume 10");
      Host.Execute("play music song.mp3");
      WaitForWindow(1);
      Control volume = SkinControl(1, "Control3");
      // The press is at three quarters of the bar's width, which maps to 75 on the 0 to 100 scale;
      // on a 200-pixel bar it lands at x 150.
      Press(volume, OnUI(() => volume.Width) * 3 / 4, 5);
      Assert.Equal(75, g_Player.Volume);
    }

    [Fact]
    public void EqualizerFollowsTheSpectrumAndItsPeaksHoldThenFall()
    {
      // There are 16 bands: the first eight at full level (1) and the last eight at half (0.5).
      Host.Execute("spectrum 1 1 1 1 1 1 1 1 0.5 0.5 0.5 0.5 0.5 0.5 0.5 0.5");
      Host.Execute("play music song.mp3");
      WaitForWindow(1);
      MPD2_Equalizer equalizer = (MPD2_Equalizer)SkinControl(1, "Control4");
      int height = OnUI(() => equalizer.Height);
      // Band values are scaled to the control's height, so on a 100-pixel equalizer band 0 reads
      // 100 and band 15 reads 50.
      WaitFor(() => OnUI(() => equalizer.Bands[0].Value == height && equalizer.Bands[15].Value == height / 2));

      Host.Execute("spectrum 0");
      WaitFor(() => OnUI(() => equalizer.Bands[0].Value == 0));
      // Just after the band drops to 0, its peak must still be held above half height; the peak
      // then falls on its own to 0.
      Assert.True(OnUI(() => equalizer.Bands[0].Falloff) > height / 2);
      WaitFor(() => OnUI(() => equalizer.Bands[0].Falloff == 0));
    }

    [Fact]
    public void LabelShowsItsPropertyOnScreen()
    {
      Control label = SkinControl(0, "Control1");
      // The label's text is read at once, so it must already be set when Host.Execute returns.
      Host.Execute("property #currentmodule My Music");
      Assert.Equal("My Music", OnUI(() => ((MPD2_Label)label).Label));
      // Text pixels where the label lies in its window: a label Mono parked elsewhere leaves none.
      WaitFor(() => HasText(label));

      // The property command with no value sets the property to an empty string, and the label
      // must then draw nothing.
      Host.Execute("property #currentmodule");
      Assert.Equal("", OnUI(() => ((MPD2_Label)label).Label));
      WaitFor(() => !HasText(label));
    }

    [Fact]
    public void HeaderLabelSetEmptyShowsNoText()
    {
      MPD2_HeaderLabel header = (MPD2_HeaderLabel)SkinControl(0, "Control0");
      // The header first has to show text, so the empty check afterwards proves the change.
      WaitFor(() => HasText(header));
      OnUI(() => header.Label = "");
      try
      {
        WaitFor(() => !HasText(header));
      }
      finally
      {
        // Puts the header text back so that later tests, which share the plugin, do not find an
        // empty header.
        OnUI(() => header.Label = "MPDisplay2");
      }
    }

    [Fact]
    public void LabelJoinsTheActiveWindowsPartsAndLetsGoOfThePropertiesWhenDisposed()
    {
      // Writes a skin file for this test only: Control0 joins #a, #b and #c on window 7, and only
      // #a and #b on window 8. The file is deleted in finally.
      string skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "MPDisplay2", "Skin", "Default", "LabelParts.xml");
      File.WriteAllText(skin, "<MPDisplay2><section name=\"Control0\"><entry name=\"Label-WinID-7\">#a+#b+#c</entry>" +
                              "<entry name=\"Label-WinID-8\">#a+#b</entry></section></MPDisplay2>");
      foreach (string part in new[] { "a", "b", "c" })
        Host.Execute("property #" + part + " " + part.ToUpper());
      MPD2_Label label = OnUI(() =>
      {
        var added = new MPD2_Label { Name = "Control0" };
        MPD2Utils.GetWindowByID(0).Controls.Add(added);
        added.LoadSettings("LabelParts.xml", "Control0");
        return added;
      });
      try
      {
        Host.Execute("window 7");
        // Read without waiting: with #a, #b and #c set to A, B and C, window 7 must already show
        // "ABC" when the command returns.
        Assert.Equal("ABC", label.Label);
        Host.Execute("window 8");
        Assert.Equal("AB", label.Label);

        OnUI(() => { label.Dispose(); return 0; });
        Host.Execute("property #a Z");
        // Once disposed, the label must have let go of its properties, so setting #a to Z leaves
        // "AB" unchanged.
        Assert.Equal("AB", label.Label);
      }
      finally
      {
        OnUI(() => { label.Dispose(); return 0; });
        File.Delete(skin);
      }
    }

    [Fact]
    public void ProgressBarShowsItsPropertyTheFirstTimeItsWindowOpens()
    {
      // The rating is set before window 1 first opens, so the bar has to read the property's
      // current value when it appears and not wait for a change event.
      Host.Execute("property #Play.Current.Rating 7");
      Host.Execute("play music song.mp3");
      WaitForWindow(1);
      // A rating of 7 fills the bar past half its width but short of nine tenths.
      WaitForColours(SkinControl(1, "Control2"), (0.5, Color.FromArgb(70, 130, 180)), (0.9, Color.Black));

      // A decimal point is read as one where the culture's is a comma.
      CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
      try
      {
        Host.Execute("property #Play.Current.Rating 2.5");
        // A rating of 2.5 fills the bar past a tenth of its width but short of half.
        WaitForColours(SkinControl(1, "Control2"), (0.1, Color.FromArgb(70, 130, 180)), (0.5, Color.Black));
      }
      finally
      {
        CultureInfo.DefaultThreadCurrentCulture = null;
      }
    }

    [Fact]
    public void TrackBarDragSeeksOnFromThePlayedPosition()
    {
      Host.Execute("play music song.mp3 200");
      WaitForWindow(1);
      // 50 s of a 200 s song is a quarter, so the bar is filled at 0.2 of its width.
      g_Player.SeekAbsolute(50);
      Control bar = SkinControl(1, "Control1");
      WaitForColours(bar, (0.2, Color.FromArgb(70, 130, 180)));

      Press(bar, 100, 10);
      Press(bar, 110, 10, "OnMouseMove");
      // A 10-pixel drag must move playback only a little from where it was, not to the second
      // under the pointer; the range allows for the clock running on during the test.
      Assert.InRange(g_Player.CurrentPosition, 51, 54);
    }

    [Fact]
    public void ImageShowsThePictureNamedByItsProperty()
    {
      Host.Execute("property #selectedthumb " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "MPDisplay2", "Skin", "Default", "Images", "tv_timeshift.png"));
      // The centre of the image control must take the colour of the picture named by
      // #selectedthumb.
      WaitForColours(SkinControl(0, "Control3"), (0.5, Color.FromArgb(200, 40, 40)));
    }

    [Fact]
    public void TvProgressBarTakesTheRecordPercentagesWhenTheChannelDialogCloses()
    {
      Host.Execute("fullscreen on");
      Host.Execute("play tv channel.ts 100");
      // With fullscreen on, TV goes to window 2; seeking to 50 of 100 s puts the time-shift point
      // at half.
      WaitForWindow(2);
      g_Player.SeekAbsolute(50);
      Host.Execute("dialog 600");
      // The plugin looks at the host's dialog every 250 ms.
      Thread.Sleep(1000);
      Host.Execute("dialog close");
      // Time-shift (red) up to half, live (green) beyond.
      WaitForColours(SkinControl(2, "Control1"), (0.25, Color.FromArgb(200, 40, 40)), (0.75, Color.FromArgb(40, 170, 70)));
    }

    [Fact]
    public void TvProgressDragSeeksOnFromThePlayedPositionOverTheWholeStream()
    {
      Host.Execute("fullscreen on");
      Host.Execute("play tv channel.ts 600");
      WaitForWindow(2);
      g_Player.SeekAbsolute(300);
      // Called directly so that the record percentages are set before the bar's next poll.
      TVHome.UpdateProgressPercentageBar();
      // The bar takes the stream's length with the percentages on its next poll, every 500 ms.
      Thread.Sleep(1000);

      Control bar = SkinControl(2, "Control1");
      Press(bar, 100, 10);
      // Five 10-pixel moves make a 50-pixel drag after the press at x 100.
      foreach (int x in new[] { 110, 120, 130, 140, 150 })
        Press(bar, x, 10, "OnMouseMove");
      // Playback must land just past 300 s, reached from where it was playing, with the bar
      // standing for the whole 600 s stream.
      Assert.InRange(g_Player.CurrentPosition, 305, 308);
    }

    [Fact]
    public void ListDragScrollsDownUntilTheLastRowShows()
    {
      MPD2_ListControl list = HomeListOfFortySongs();
      // Rows take their height from the text drawn in them.
      OnUI(() => { list.Refresh(); return 0; });

      Press(list, 10, 10);
      // Drags from y 10 down to the bottom edge in 16-pixel steps.
      for (int y = 26; y < OnUI(() => list.Height); y += 16)
        Press(list, 10, y, "OnMouseMove");
      // The last row must just reach the bottom: with a height of 320 and rows of 20 pixels, 16
      // rows fit, so the first visible index is 24.
      Assert.Equal(40 - OnUI(() => list.Height / list.ItemHeight), OnUI(() => list.FirstVisibleIndex));
    }

    [Fact]
    public void ListShowsAndTapsTheButtonsOfAGroupNestedInAnActionGroup()
    {
      MPD2_ListControl list = (MPD2_ListControl)SkinControl(0, "Control2");
      // The stub's GetWindow returns a new, unstored window for an id it has never stored. The
      // edits below only stick because window 36 already exists after this command; its Unused
      // button is then cleared.
      Host.Execute("buttons 36 Unused");
      var buttons = new GUIGroup();
      buttons.Children.Add(new GUIButtonControl { Label = "Play" });
      buttons.Children.Add(new GUICheckButton { Label = "Repeat" });
      GUIGroup group = buttons;
      // Wraps the buttons in two more groups, so they sit three groups deep inside the action
      // group.
      for (int depth = 0; depth < 2; depth++)
      {
        var outer = new GUIGroup();
        outer.Children.Add(group);
        group = outer;
      }
      var actionGroup = new GUIActionGroup();
      actionGroup.Children.Add(group);
      GUIWindowManager.GetWindow(36).Children.Clear();
      GUIWindowManager.GetWindow(36).Children.Add(actionGroup);

      Host.Execute("window 36");
      WaitFor(() => OnUI(() => list.Count == 2));
      Assert.Equal(new[] { "Play", "Repeat" }, OnUI(() => new[] { list.Items[0].Text, list.Items[1].Text }));
      // The list's inner top plus one and a half row heights is the middle of the second row; with
      // 20-pixel rows that is 30 pixels down.
      int secondRow = OnUI(() => list.ItemInnerClientRect.Y + list.ItemHeight * 3 / 2);
      var actions = ActionsDuring(sent =>
      {
        // The first tap only focuses the button, and the stub's Focus setter then sets
        // #highlightedbutton.
        Press(list, 10, secondRow);
        Assert.Equal("Repeat", GUIPropertyManager.GetProperty("#highlightedbutton"));
        Press(list, 10, secondRow);
      });
      // Only the second tap sends an action, so exactly one select action comes out of the two
      // taps.
      Assert.Equal(Action.ActionType.ACTION_SELECT_ITEM, Assert.Single(actions));
    }

    [Fact]
    public void ListTapSelectsTheRowInTheHostAndASecondTapSelectsTheItem()
    {
      MPD2_ListControl list = (MPD2_ListControl)SkinControl(0, "Control2");
      Host.Execute("facade 501 Song one;Song two;Song three");
      Host.Execute("window 501");
      WaitFor(() => OnUI(() => list.Count == 3));
      int secondRow = OnUI(() => list.ItemInnerClientRect.Y + list.ItemHeight * 3 / 2);
      var actions = ActionsDuring(sent =>
      {
        // The first tap goes through SelectItemControl, which updates #selecteditem but sends no
        // action.
        Press(list, 10, secondRow);
        Assert.Equal("Song two", GUIPropertyManager.GetProperty("#selecteditem"));
        Assert.Empty(sent);
        Press(list, 10, secondRow);
      });
      Assert.Equal(Action.ActionType.ACTION_SELECT_ITEM, Assert.Single(actions));
    }

    [Fact]
    public void StopEndsTheGuiThread()
    {
      // This stops the plugin that every other test shares, so the orderer must run this test
      // last.
      fixture.Plugin.Stop();
      Assert.False(fixture.GuiThread.IsAlive);
    }
  }
}
