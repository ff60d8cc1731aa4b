using System;
using System.Windows;
using System.Windows.Forms;
using FENDAVIO.Helper;
using LANLALOR.CDM.Models;

namespace FENDAVIO
{
    /// <summary>
    /// The program's start. It keeps the command line, lets one instance run, puts the tray icon up
    /// and asks for the first run of Program.Main2. Other threads end or repeat a run through the
    /// static members below: they only set ProcessIcons' flags, and the tray's 150 ms tick acts on
    /// them on the UI thread.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The command line, handed to each run of Program.Main2.
        /// </summary>
        public static string[] Args = new string[0];
        public static CoAuth coAuth;
        public static FileWatcherClient FileWatcher = new FileWatcherClient();

        /// <summary>
        /// The Azure app registrations the program signs in with: the advanced one allows the
        /// drive management, the basic one maps no converged drives. The product's own ids are not
        /// in the repository; these placeholders stand for them.
        /// </summary>
        public static string azureAppID = "00000000-0000-0000-0000-00000000cd01";
        public static string azureAppIDBasic = "00000000-0000-0000-0000-00000000cd02";

        /// <summary>
        /// The product's web address; its host is the domain of the cookies kept on disk.
        /// </summary>
        public static Uri internalCDMAppUrl = new Uri("https://app.example/");

        private static ProcessIcons processIcons;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Args = e.Args;
            // Program's mutex is created owned; a second instance cannot take it and ends here.
            if (!Program.mutex.WaitOne(TimeSpan.Zero, true))
            {
                Shutdown();
                return;
            }
            processIcons = new ProcessIcons();
            processIcons.Start();
            Start();
        }

        /// <summary>
        /// Asks for a new run of Program.Main2 with args, or the current command line when null.
        /// doNotClearOnRestart keeps the caches (the run gets /PreClear=false).
        /// </summary>
        public static void Start(string[] args = null, bool doNotClearOnRestart = false)
        {
            if (args != null) Args = args;
            ProcessIcons.DoNotClearOnRestart = doNotClearOnRestart;
            ProcessIcons.stop = false;
            ProcessIcons.isStopped = false;
            ProcessIcons.showError = false;
            ProcessIcons.restart = true;
        }

        /// <summary>
        /// Ends the run with message and type. formOrRetry 1 to 4 picks what a click on the stop
        /// balloon opens (1 sign-in, 2 drive management, 3 about, 4 download page); a larger value
        /// is the seconds after which the tray retries, as retry is. silent suppresses the stop
        /// balloon; the message still shows as the tray's tooltip.
        /// </summary>
        public static void Stop(string message, NotificationTypes type, int formOrRetry = 0, int retry = 0, bool silent = false)
        {
            bool isForm = formOrRetry >= 1 && formOrRetry <= 4;
            ProcessIcons.kindOfForm = isForm ? formOrRetry : 0;
            LANLALOR.CDM.Models.Error.retry = isForm || formOrRetry == 0 ? retry : formOrRetry;
            ProcessIcons.stopMsg = message;
            ProcessIcons.notificationType = type;
            ProcessIcons.showBalloonTip = !silent;
            ProcessIcons.restart = false;
            ProcessIcons.stop = true;
        }

        /// <summary>
        /// Shows a balloon from the tray on its next tick. A link opens when the balloon is
        /// clicked. trackerId and neverToExpire are taken as the callers give them; the tray shows
        /// each balloon once.
        /// </summary>
        public static void ShowBubble(string message, NotificationTypes type, ToolTipIcon icon, Uri link = null, int trackerId = 0, bool neverToExpire = false)
        {
            Balloon.title = Language.Resource.About_ProductName;
            Balloon.message = message;
            Balloon.notificationType = type;
            Balloon.type = icon;
            Balloon.link = link;
            Balloon.show = true;
        }

        /// <summary>
        /// Ends the program: the tray hides its icon and exits on its next tick.
        /// </summary>
        public static void Exit()
        {
            ProcessIcons.isExit = true;
        }

        /// <summary>
        /// After sign-out has unmapped the drives: nothing of the last run stays listed.
        /// </summary>
        public static void Cleanup()
        {
            ClearMappingDataList();
            UserDetails.driveCount = 0;
            ProcessIcons.PreviousDriveCount = 0;
        }

        /// <summary>
        /// Empties the drive lists before a run builds them again.
        /// </summary>
        public static void ClearMappingDataList()
        {
            MappingDataList.MappableDrivesCnt = 0;
            MappingDataList.SPStatic.Clear();
            MappingDataList.OneDrive.Clear();
            MappingDataList.Shortcuts.Clear();
            MappingDataList.MSTeams.Clear();
            MappingDataList.SPSites.Clear();
            MappingDataList.SPFullConverge.Clear();
            MappingDataList.AllMappings.Clear();
        }
    }
}
