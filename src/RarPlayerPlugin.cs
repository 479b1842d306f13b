using System;
using System.IO;
using System.Diagnostics;

using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Util;

namespace MediaPortal.Plugins
{
    public class RarPlayerPlugin : IExternalPlayer, ISetupForm
    {
        string _currentPlayedFile;

        #region IPlayer implementation

        /// <summary>
        /// Player plugin constructor
        /// </summary>
        public RarPlayerPlugin()
        {
        }

        /// <summary>
        /// Author's Name
        /// </summary>
        public override string AuthorName
        {
            get
            {
                return "Sample Author";
            }
        }

        /// <summary>
        /// The supported extensions 
        /// </summary>
        /// <returns></returns>
        public override string[] GetAllSupportedExtensions()
        {
            return new string[] { ".rar" };
        }

        /// <summary>
        /// The Player Name
        /// </summary>
        public override string PlayerName
        {
            get
            {
                return "RarPlayerMount";
            }
        }

        /// <summary>
        /// Check whether RarPlayerPlugin supports a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public override bool SupportsFile(string filename)
        {
            return filename.EndsWith(".rar", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Version Number
        /// </summary>
        public override string VersionNumber
        {
            get
            {
                return "2.4.0.0";
            }
        }
        #endregion IPlayer implementation

        #region ISetupForm implementation

        public bool CanEnable()
        {
            return true;
        }

        public bool DefaultEnabled()
        {
            return true;
        }

        public override string Description()
        {
            return "Mount RAR files for playback";
        }

        public bool HasSetup()
        {
            return false;
        }

        public override void ShowPlugin()
        {
        }
        #endregion ISetupForm implementation

        /// <summary>
        /// Always returns false, whether or not a file was found; playback is started separately by
        /// sending a play message (or by the disc image mount), not by this player.
        /// </summary>
        public override bool Play(string strFile)
        {
            // Mount RAR File
            string movieFilename = MountRar(strFile);

            string mountedFileName = "";
            // An empty result means nothing was unpacked, so no handler is attached and nothing
            // plays.
            if (movieFilename.Length > 0 && File.Exists(movieFilename))
            {
                _currentPlayedFile = movieFilename;

                // The handler is attached before playback starts so that a stop or end message is
                // not missed.
                GUIWindowManager.Receivers += new SendMessageHandler(GUIWindowManager_Receivers);

                // Process DAEMON Tools virtual drive
                if (DaemonTools.IsEnabled)
                {
                    string strExtension = Path.GetExtension(movieFilename);
                    if (DaemonTools.IsImageFile(strExtension))
                    {
                        DaemonTools.Mount(movieFilename, ref mountedFileName);
                    }
                    else
                    {
                        PlayFile(movieFilename);
                    }
                }
                else
                {
                    PlayFile(movieFilename);
                }
            }

            return false;
        }

        /// <summary>
        /// Handler runs for every window message; it only acts on a playback stopped or ended
        /// message, and then detaches itself so a single Play gets a single cleanup.
        /// </summary>
        void GUIWindowManager_Receivers(GUIMessage message)
        {
            if (message.Message == GUIMessage.MessageType.GUI_MSG_PLAYBACK_STOPPED ||
                message.Message == GUIMessage.MessageType.GUI_MSG_PLAYBACK_ENDED)
            {
                if (!String.IsNullOrEmpty(_currentPlayedFile))
                {
                    Log.Info("RarPlayer: Unmounting file {0}", _currentPlayedFile);

                    // Process DAEMON Tools virtual drive
                    if (DaemonTools.IsEnabled && DaemonTools.IsMounted(_currentPlayedFile))
                    {
                        DaemonTools.UnMount();
                        // Twenty sleeps of 100 ms give the virtual drive about two seconds to let
                        // go before the RAR drive is unmounted.
                        for (int i = 0; i < 20; i++)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    UnmountRar();
                
                    // Clearing the file makes a second stopped or ended message do nothing beyond
                    // detaching.
                    _currentPlayedFile = null;
                }

                // A fresh delegate wrapping the same instance method compares equal to the one
                // added in Play, so this removes that subscription.
                GUIWindowManager.Receivers -= new SendMessageHandler(GUIWindowManager_Receivers);
            }
        }

        /// <summary>
        /// Returns the full path of the first file on M: named UNPACKED with any extension, or an
        /// empty string when M: was not made or holds no such file (then it is unmounted).
        /// </summary>
        string MountRar(string filename)
        {
            Log.Info("RarPlayer: Mount file {0}", filename);

            // Check for M directory
            try
            {
                // An existing M: drive means an earlier archive is still mounted; it is torn down
                // first so the new mount can take the same drive letter.
                if (Directory.Exists("M:\\"))
                {
                    Log.Info("RarPlayer: RAR file already mounted. Unmounting.");

                    // Process DAEMON Tools virtual drive
                    if (DaemonTools.IsEnabled)
                    {
                        DaemonTools.UnMount();
                        for (int i = 0; i < 20; i++)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    UnmountRar();

                    // About three seconds for the old drive to disappear before the new one is
                    // created.
                    for (int i = 0; i < 30; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch
            {
                // Any exception from the check is logged and ignored, so mounting goes on either
                // way.
                Log.Info("RarPlayer: Expected error, file doesn't exist yet: {0}", filename);
            }
            

            // Create the argument for this file
            string args = String.Format("/silent \"{0}\"", filename);

            // Prepare the process to start
            Process rarProcess = new Process();
            rarProcess.StartInfo.FileName = "RarMount2.exe";
            rarProcess.StartInfo.WorkingDirectory = ".";	// folder of the application 
            rarProcess.StartInfo.Arguments = args;
            rarProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;	// start it minimized 
            rarProcess.StartInfo.UseShellExecute = false;  // We only want to extract it and there's nothing to do

            // Start the process
            rarProcess.Start();

            // The RAR process is not waited on; these three seconds give it time to start before
            // the drive is attached to it.
            for (int i = 0; i < 30; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            
            // Create the argument for this file
            string mountArgs = "-a -t proxy -m M: -u 5 -o ro,rem,ip -f 127.0.0.1:32123 -b 0 -s 31G";

            // Prepare the process to start
            Process mountProcess = new Process();
            mountProcess.StartInfo.FileName = "imdisk.exe";
            mountProcess.StartInfo.WorkingDirectory = ".";	// folder of the application 
            mountProcess.StartInfo.Arguments = mountArgs;
            mountProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;	// start it minimized 
            mountProcess.StartInfo.UseShellExecute = false;  // We only want to extract it and there's nothing to do

            // Start the process
            mountProcess.Start();

            // The drive must exist before M: is listed below.
            mountProcess.WaitForExit();

            DirectoryInfo diM = new DirectoryInfo("M:\\");
            // If M: was not made, nothing was unpacked.
            if (!diM.Exists)
            {
                return "";
            }
            FileInfo[] mFiles = diM.GetFiles("UNPACKED.*");
            if (mFiles.Length > 0)
            {
                return mFiles[0].FullName;
            }

            // Nothing plays from a drive without the file, so it is unmounted again.
            UnmountRar();
            return "";
        }

        void UnmountRar()
        {
            // Removes unit 5, the same unit number used when mounting.
            string args = "-d -u 5";

            // Prepare the process to start
            Process unMountProcess = new Process();
            unMountProcess.StartInfo.FileName = "imdisk.exe";
            unMountProcess.StartInfo.WorkingDirectory = ".";	// folder of the application 
            unMountProcess.StartInfo.Arguments = args;
            unMountProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;	// start it minimized 
            unMountProcess.StartInfo.UseShellExecute = false;  // We only want to extract it and there's nothing to do

            // Start the process
            unMountProcess.Start();

            // Waiting makes the drive removal finish before the caller goes on.
            unMountProcess.WaitForExit();
        }

        void PlayFile(string movieFilename)
        {
            // Force Play
            Log.Info("RarPlayer: Play file {0}", movieFilename);
            // Sent as a thread message so the GUI thread plays the unpacked file.
            GUIMessage msg = new GUIMessage(GUIMessage.MessageType.GUI_MSG_PLAY_FILE, 0, 0, 0, 0, 0, null);
            msg.Label = movieFilename;
            GUIGraphicsContext.ResetLastActivity();
            GUIWindowManager.SendThreadMessage(msg);

            // After playback is queued, switches to the full-screen video window.
            GUIMessage message = new GUIMessage(GUIMessage.MessageType.GUI_MSG_SWITCH_FULL_WINDOWED, 0, 0, 0, (int)GUIWindow.Window.WINDOW_FULLSCREEN_VIDEO, 0, null);
            GUIWindowManager.SendThreadMessage(message);
        }

    }
}
