// Stand-in for the MediaPortal host's library, DAEMON Tools support included: only what the plug-in and the example call.
using System;

namespace MediaPortal.Player
{
    public abstract class IExternalPlayer
    {
        public abstract string AuthorName { get; }
        public abstract string PlayerName { get; }
        public abstract string VersionNumber { get; }
        public abstract string[] GetAllSupportedExtensions();
        public abstract bool SupportsFile(string filename);
        public abstract string Description();
        public abstract void ShowPlugin();
        public abstract bool Play(string strFile);
    }
}

namespace MediaPortal.GUI.Library
{
    public interface ISetupForm
    {
        string Description();
        bool CanEnable();
        bool DefaultEnabled();
        bool HasSetup();
        void ShowPlugin();
    }

    public delegate void SendMessageHandler(GUIMessage message);

    public class GUIMessage
    {
        public enum MessageType { GUI_MSG_PLAY_FILE, GUI_MSG_SWITCH_FULL_WINDOWED, GUI_MSG_PLAYBACK_STOPPED, GUI_MSG_PLAYBACK_ENDED }

        public GUIMessage(MessageType message, int windowId, int senderId, int controlId, int param1, int param2, object lParam)
        {
            Message = message;
            Param1 = param1;
        }

        public MessageType Message { get; set; }
        public string Label { get; set; }
        public int Param1 { get; set; }
    }

    public static class GUIWindowManager
    {
        public static event SendMessageHandler Receivers;

        /// <summary>
        /// Calls the receivers at once on the caller's thread; MediaPortal queues thread messages
        /// for its GUI thread to handle later.
        /// </summary>
        public static void SendThreadMessage(GUIMessage message)
        {
            Receivers?.Invoke(message);
        }
    }

    public static class GUIGraphicsContext
    {
        // No screensaver here.
        public static void ResetLastActivity() { }
    }

    public class GUIWindow
    {
        public enum Window { WINDOW_FULLSCREEN_VIDEO = 2005 }
    }

    public static class Log
    {
        public static void Info(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}

namespace MediaPortal.Util
{
    using MediaPortal.GUI.Library;

    public static class DaemonTools
    {
        static readonly string[] ImageExtensions = { ".iso", ".img", ".bin", ".cue", ".nrg", ".mdf", ".mds", ".ccd" };
        static string _mountedImage;

        public static bool IsEnabled { get; set; }

        public static bool IsImageFile(string extension)
        {
            return Array.IndexOf(ImageExtensions, extension.ToLowerInvariant()) >= 0;
        }

        public static bool Mount(string isoFile, ref string virtualDrive)
        {
            // Nothing is mounted, and the drive is always V:. MediaPortal's DaemonTools runs the
            // DAEMON Tools program to mount the image.
            _mountedImage = isoFile;
            virtualDrive = "V:";
            Log.Info("DaemonTools: Mounted {0} on {1}", isoFile, virtualDrive);
            return true;
        }

        public static bool IsMounted(string isoFile)
        {
            return isoFile == _mountedImage;
        }

        public static void UnMount()
        {
            Log.Info("DaemonTools: Unmounted {0}", _mountedImage);
            _mountedImage = null;
        }
    }
}
