/*
 * Runs RarPlayerPlugin end to end and records every message it sends to the host in _sent. Most
 * tests play an archive from the data folder, check those messages and the drive folder, then send
 * a stopped or ended message and expect the drive to be gone. The constructor subscribes to the
 * host's messages and Dispose unsubscribes and turns DaemonTools off, so no test sees another
 * test's messages or setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaPortal.GUI.Library;
using MediaPortal.Plugins;
using MediaPortal.Util;
using Xunit;

// One class, so that the tests run one at a time: they share the drive folder, the port and the host's state.
public class RarPlayerPluginTests : IDisposable
{
    /// <summary>
    /// The folder expected for drive M:, the -m value plus a backslash; Directory.Exists on it
    /// tells whether the drive is still there.
    /// </summary>
    const string Drive = "M:\\";
    readonly RarPlayerPlugin _player = new RarPlayerPlugin();
    /// <summary>
    /// Filled in send order, and at once, because SendThreadMessage calls the receivers on the
    /// sending thread.
    /// </summary>
    readonly List<GUIMessage> _sent = new List<GUIMessage>();

    public RarPlayerPluginTests()
    {
        // Delegates made from the same method group compare equal, so the removal in Dispose finds
        // this handler.
        GUIWindowManager.Receivers += _sent.Add;
    }

    public void Dispose()
    {
        GUIWindowManager.Receivers -= _sent.Add;
        DaemonTools.IsEnabled = false;
    }

    static string Unpacked(string extension)
    {
        // GetFullPath makes the expected name match the full path the plug-in puts in the message
        // label; for example, ".avi" gives the full form of the drive's UNPACKED.avi.
        return Path.GetFullPath(Path.Combine(Drive, "UNPACKED" + extension));
    }

    static void Send(GUIMessage.MessageType type)
    {
        GUIWindowManager.SendThreadMessage(new GUIMessage(type, 0, 0, 0, 0, 0, null));
    }

    [Fact]
    public void TakesRarFilesInAnyCaseOnly()
    {
        Assert.True(_player.SupportsFile("film.rar"));
        Assert.True(_player.SupportsFile(@"C:\Movies\Film.RaR"));
        Assert.False(_player.SupportsFile("film.avi"));
        Assert.False(_player.SupportsFile("film.rar.txt"));
    }

    [Fact]
    public void PlaysTheUnpackedVideoFullScreenAndUnmountsWhenPlaybackStops()
    {
        // False is expected even when playback starts, because the host is asked to play through
        // the messages checked below.
        Assert.False(_player.Play("data/video.rar"));

        Assert.Equal(2, _sent.Count);
        Assert.Equal(GUIMessage.MessageType.GUI_MSG_PLAY_FILE, _sent[0].Message);
        Assert.Equal(Unpacked(".avi"), _sent[0].Label);
        // Reading the file at the labelled path shows the archive's bytes reached the drive.
        Assert.Equal("video bytes", File.ReadAllText(_sent[0].Label));
        Assert.Equal(GUIMessage.MessageType.GUI_MSG_SWITCH_FULL_WINDOWED, _sent[1].Message);
        Assert.Equal((int)GUIWindow.Window.WINDOW_FULLSCREEN_VIDEO, _sent[1].Param1);

        Send(GUIMessage.MessageType.GUI_MSG_PLAYBACK_STOPPED);
        Assert.False(Directory.Exists(Drive));
    }

    [Fact]
    public void MountsADiscImageThroughDaemonToolsAndUnmountsBothWhenPlaybackEnds()
    {
        DaemonTools.IsEnabled = true;
        // With DaemonTools on, the unpacked .iso is expected to be mounted and not sent to the
        // host, so no message follows.
        Assert.False(_player.Play("data/image.rar"));

        // IsMounted compares the path with the last one given to Mount, so this checks that the
        // full unpacked path was mounted.
        Assert.True(DaemonTools.IsMounted(Unpacked(".iso")));
        Assert.Empty(_sent);

        Send(GUIMessage.MessageType.GUI_MSG_PLAYBACK_ENDED);
        Assert.False(DaemonTools.IsMounted(Unpacked(".iso")));
        Assert.False(Directory.Exists(Drive));
    }

    [Fact]
    public void PlayingWhileAnotherArchiveIsMountedReplacesIt()
    {
        _player.Play("data/video.rar");
        _player.Play("data/image.rar");

        // The first Play sent messages 0 and 1, so the second Play's GUI_MSG_PLAY_FILE is the
        // third; DaemonTools is off, so the .iso goes to the host.
        Assert.Equal(Unpacked(".iso"), _sent[2].Label);
        Assert.Equal(new[] { "UNPACKED.iso" }, Directory.GetFiles(Drive).Select(Path.GetFileName));

        Send(GUIMessage.MessageType.GUI_MSG_PLAYBACK_STOPPED);
        Assert.False(Directory.Exists(Drive));
    }

    [Fact]
    public void PlaysNothingFromAnEmptyOrMissingArchive()
    {
        // An empty archive gets an empty name from RarMount2, so the drive holds no file and
        // nothing is sent.
        Assert.False(_player.Play("data/empty.rar"));
        Assert.Empty(_sent);

        // No drive is made for a missing archive.
        Assert.False(_player.Play("data/missing.rar"));
        Assert.Empty(_sent);
    }
}
