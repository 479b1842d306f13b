// Does the host's part and no more: lists the plug-in, plays a file through it, and says when playback stops.
using System;
using MediaPortal.GUI.Library;
using MediaPortal.Plugins;
using MediaPortal.Util;

class Example
{
    static int Main(string[] args)
    {
        RarPlayerPlugin player = new RarPlayerPlugin();
        Console.WriteLine("{0} {1} by {2}: {3} (can enable: {4}, enabled by default: {5}, has setup: {6})",
            player.PlayerName, player.VersionNumber, player.AuthorName, player.Description(),
            player.CanEnable(), player.DefaultEnabled(), player.HasSetup());
        // args[0] is the archive path and must be given.
        if (!player.SupportsFile(args[0]))
        {
            Console.WriteLine("{0} does not play {1}", player.PlayerName, args[0]);
            return 1;
        }

        // Checking > 0 means the flag counts only after the file name: "x.rar --daemontools"
        // enables it, but "--daemontools" as args[0] does not.
        DaemonTools.IsEnabled = Array.IndexOf(args, "--daemontools") > 0;
        // Prints each message the plug-in sends to the host.
        GUIWindowManager.Receivers += message =>
            Console.WriteLine("Message {0}: Label {1}, Param1 {2}", message.Message, message.Label, message.Param1);
        Console.WriteLine("Play returned {0}", player.Play(args[0]));

        Console.WriteLine("Press Enter to stop playback.");
        Console.ReadLine();
        // Sends the stop that the host sends when the user stops, so the plug-in can clean up.
        GUIWindowManager.SendThreadMessage(new GUIMessage(GUIMessage.MessageType.GUI_MSG_PLAYBACK_STOPPED, 0, 0, 0, 0, 0, null));
        return 0;
    }
}
