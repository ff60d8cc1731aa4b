/*
 * Drives a tray icon that shows the state of a background drive-mapping thread and reacts to
 * static flags set by other code. A 150 ms UI timer runs once Start enables it. On each tick it
 * reads isExit, signout, restart, stop and isStopped together with shared model state such as
 * drive counts, Balloon, Waiting and Messages. It then sets the icon, the tooltip and any balloon,
 * and cycles through 11 frame icons while mapping runs. Restart launches Program.Main2 on a new
 * STA thread, while Stop aborts that thread, shows the error icon and wires a one-shot balloon
 * handler chosen by kindOfForm. A separate retry timer waits for the WebClient service to run and
 * then calls App.Start.
 */
using FENDAVIO.Extensions;
using FENDAVIO.Helper;
using FENDAVIO.Language;
using FENDAVIO.Properties;
using TelmeMex.Network;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Application = System.Windows.Forms.Application;
using Error = LANLALOR.CDM.Models.Error;

using LANLALOR.CDM.Models;
using System.Linq;
using FENDAVIO;
using CDMRPC;
using static LANLALOR.CDM.Models.UserDetails;

namespace FENDAVIO
{
    public class ProcessIcons : IDisposable
    {
        public static string[] args;
        /// <summary>
        /// Set to the instance in the constructor so other code can reach the live tray object.
        /// </summary>
        public static object processIcons = null;
        private NotifyIcon ni;
        /// <summary>
        /// Animation and state-polling timer; it runs on the UI thread, so its handlers can touch
        /// the NotifyIcon directly.
        /// </summary>
        private System.Windows.Forms.Timer ChangeIcons = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer timerWebClient = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer timerRetry = new System.Windows.Forms.Timer();

        /// <summary>
        /// Index of the next frame in icons; it runs from 0 to 10 and is reset to 0 after the last
        /// frame has been held.
        /// </summary>
        private int currentIcon;
        private Icon[] icons;
        /// <summary>
        /// Counts the extra ticks the last frame has been held; evenCycle flips each time a full
        /// cycle ends.
        /// </summary>
        private int lastFrameHoldTicks = 0;
        private bool evenCycle = true;

        Microsoft.Win32.RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"software\TelmeMex\CloudDriveMapper", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
        /// <summary>
        /// Flags written by other code and read on every tick of ChangeIcons.
        /// </summary>
        public static bool isStopped, showError, isExit, showDriveDetails, stop, restart;
        public static bool signout { get; set; } = false;
        /// <summary>
        /// Limits the choice of the stopped-state icon to the first tick after mapping stops;
        /// running ticks and Restart set it back to true.
        /// </summary>
        private bool stopOnce = true;
        public static bool showErrorMsg = false;
        public static string errorMsg = "";
        public static string stopMsg;
        public static LANLALOR.CDM.Models.NotificationTypes notificationType;
        /// <summary>
        /// Baseline drive count for the drive-details balloon; while it is 0, that balloon is never
        /// shown.
        /// </summary>
        public static int PreviousDriveCount = 0;
        public static bool DoNotClearOnRestart = false;
        public static int _driveCount = 0;



        /// <summary>
        /// Each click rebuilds the menu and disposes the old one, and holding Ctrl asks
        /// ContextMenus for its debug variant. The non-public ShowContextMenu is called through
        /// reflection so the menu opens on any click, not only on the right-button click NotifyIcon
        /// handles itself.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            bool isDebug = false;
            if (System.Windows.Forms.Control.ModifierKeys == Keys.Control) isDebug = true;
            ni.ContextMenuStrip?.Dispose();
            ni.ContextMenuStrip = new ContextMenus().Create(isDebug);
            MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
            mi.Invoke(ni, null);
        }
        /// <summary>
        /// Lets ni_MouseMove update the tooltip at most once per timer tick; each tick sets it back
        /// to true.
        /// </summary>
        bool isMouseMove = true;
        public ProcessIcons()
        {
            ni = new NotifyIcon();

            // Loads resources "_0" through "_10" (o - 1 for o = 1..11) as eleven frames; icons[10]
            // doubles as the idle icon once mapping has stopped.
            icons = new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }.Select(o => Resources.ResourceManager.GetObject($"_{o - 1}")).Cast<Icon>().ToArray();

            ChangeIcons.Tick += (sender, e) => ChangeIcons_Tick(sender, e);
            ChangeIcons.Interval = 150;

            // The retry timer starts at once and fires every 30 s, but its handler does nothing
            // until Error.canRetry is set; Stop can shorten the interval.
            timerRetry.Tick += new EventHandler(timerRetry_Tick);
            timerRetry.Interval = 30000;
            timerRetry.Start();



            ni.MouseClick += new MouseEventHandler(notifyIcon1_MouseClick);
            ni.MouseMove += new MouseEventHandler(ni_MouseMove);
            ni.Visible = true;

            processIcons = this;
        }


        /// <summary>
        /// Starts the WebClient service if it is not running and blocks the UI thread for 5 s to
        /// give it time. A second ServiceController is then created because a controller caches
        /// Status until Refresh, so the first one would still report the old state.
        /// </summary>
        private void timerRetry_Tick(object sender, EventArgs e)
        {
            if (Error.canRetry)
            {
                using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("WebClient"))
                {
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        WebClientStarter.startService();
                        Thread.Sleep(5000);
                    }
                }

                using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("WebClient"))
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        // Clearing canRetry and stopping the timer before App.Start makes the
                        // restart happen once per retry request.
                        Error.canRetry = false;
                        timerRetry.Stop();
                        App.Start();
                    }
                }
            }
        }

        /// <summary>
        /// While an error is shown, the tooltip holds errorMsg. Otherwise it is rewritten only when
        /// mapping has stopped, e.g. 1 drive gives "CDM - 1 " + MessagesCurrentMsg10 and 3 drives
        /// use the plural resource. With 0 drives it shows Messages.ErrorMsg, or MenueT2 when that
        /// is empty. The result is cut to 63 characters, the longest NotifyIcon.Text accepts.
        /// </summary>
        private void ni_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseMove)
            {
                ni.Visible = true;
                if (showErrorMsg)
                    ni.Text = errorMsg;
                else
                {
                    int driveCount = LANLALOR.CDM.Models.UserDetails.driveCount;
                    if (isStopped)
                        ni.Text = ("CDM - " + (driveCount > 0 ? driveCount.ToString() + (driveCount > 1 ? " " + Resource.MessagesCurrentMsg10s : " " + Resource.MessagesCurrentMsg10) :
                               string.IsNullOrEmpty(LANLALOR.CDM.Models.Messages.ErrorMsg) ? Resource.MenueT2 : LANLALOR.CDM.Models.Messages.ErrorMsg)).TruncateLongString(63);
                }
            }
            isMouseMove = false;
        }
        /// <summary>
        /// Nothing in the tray animates or follows the flags until this enables the timer.
        /// </summary>
        public void Start()
        {
            ChangeIcons.Enabled = true;
        }
        /// <summary>
        /// Shows nothing for an empty message. A Mandatory type ignores the DisableNotifications
        /// mask.
        /// </summary>
        public void ShowBalloon(string message, LANLALOR.CDM.Models.NotificationTypes notificationType, string title, ToolTipIcon BubbleType, Uri href = null)
        {
            ni.Visible = true;
            if (!string.IsNullOrEmpty(message))
                if (notificationType == LANLALOR.CDM.Models.NotificationTypes.Mandatory || !notificationType.IsSet(LANLALOR.CDM.Models.GeneralSettings.DisableNotifications))
                {
                    // Each call with a link adds a click handler and a close handler; either one
                    // removes both.
                    if (href != null)
                    {
                        // The link is kept in Tag so ni_urlClick can read it back from the sender.
                        ni.Tag = href;
                        ni.BalloonTipClicked += new EventHandler(ni_urlClick);
                        ni.BalloonTipClosed += new EventHandler(ni_urlClosed);
                    }
                    ni.ShowBalloonTip(1500, title, message, BubbleType);
                }
        }
        /// <summary>
        /// Makes Stop's icon, balloon and form wiring run once; Restart clears it.
        /// </summary>
        bool once = false;
        public static bool isMysiteCreateInProgress = false;

        public void Restart()
        {
            showErrorMsg = false;
            once = false;
            // Each call while the flag is set appends one more "/PreClear=false" to App.Args,
            // which Program.Main2 receives.
            if (DoNotClearOnRestart)
            {
                Array.Resize(ref App.Args, App.Args.Length + 1);
                App.Args[App.Args.Length - 1] = "/PreClear=false";
            }

            // A new mapping thread is started only when none is alive, and its STA apartment must
            // be set before Start. showErrorMsg and once are cleared even when a thread is still
            // running.
            if (MainWindow.mappingThread == null || !MainWindow.mappingThread.IsAlive)
            {
                MainWindow.mappingThread = new Thread(new ThreadStart(() => { Program.Main2(App.Args); }));
                MainWindow.mappingThread.SetApartmentState(ApartmentState.STA);
                MainWindow.mappingThread.Start();
                errorMsg = "";
                ni.Text = Resource.MenueT1;
                stopOnce = true;
            }
        }

        /// <summary>
        /// Picks what a click on Stop's balloon does: 1 opens authentication, 2 manage drives, 3
        /// About, and 4 starts a browser on a download page. Any other value wires nothing.
        /// </summary>
        public static int kindOfForm = 0;

        /// <summary>
        /// The retry setup runs on every call, even after once is set; e.g. Error.retry = 60 gives
        /// a 60000 ms interval. When retry is 0, the interval and timer are left as they were.
        /// </summary>
        public void Stop(string msg, LANLALOR.CDM.Models.NotificationTypes notificationType)
        {
            showErrorMsg = true;
            if (Error.retry != 0)
            {
                Error.canRetry = true;
                timerRetry.Interval = (1000 * Error.retry);
                timerRetry.Start();

            }

            if (!once)
            {
                once = true;
                // MainWindow.mappingThread is dereferenced without a null check, so Stop assumes Restart has
                // already created the mapping thread.
                MainWindow.mappingThread.Abort();
                errorMsg = msg;
                ni.Text = msg;
                ni.Icon = Resources.ERROR;
                // showBalloonTip = false suppresses the error balloon for one Stop only, since it
                // is set back to true right after.
                if (showBalloonTip && (notificationType == LANLALOR.CDM.Models.NotificationTypes.Mandatory || !notificationType.IsSet(LANLALOR.CDM.Models.GeneralSettings.DisableNotifications)))
                    ni.ShowBalloonTip(1500, Resource.About_ProductName, string.IsNullOrEmpty(msg) ? "Error" : msg, ToolTipIcon.Error);
                showBalloonTip = true;
                if (kindOfForm == 1)
                {
                    // With a forced login prompt, the modal authentication dialog opens
                    // immediately on the UI thread instead of waiting for a balloon click.
                    if (LANLALOR.CDM.Models.GeneralSettings.ForceLoginPrompt || StartupSettings.ForceLoginAuthPrompt)
                    {
                        LoadAuthForm();
                    }
                    else 
                    {
                        // These handlers are one-shot: the click or the close handler each removes
                        // both, so they do not pile up across stops.
                        ni.BalloonTipClicked += new EventHandler(ni_Click);
                        ni.BalloonTipClosed += new EventHandler(ni_Closed1);
                    }
                }
                if (kindOfForm == 2)
                {
                    ni.BalloonTipClicked += new EventHandler(ni_Click2);
                    ni.BalloonTipClosed += new EventHandler(ni_Closed2);
                }
                if (kindOfForm == 3)
                {
                    ni.BalloonTipClicked += new EventHandler(ni_Click3);
                    ni.BalloonTipClosed += new EventHandler(ni_Closed3);
                }
                if (kindOfForm == 4)
                {
                    ni.BalloonTipClicked += new EventHandler(ni_Click4);
                    ni.BalloonTipClosed += new EventHandler(ni_Closed4);
                }
            }
        }
        public static bool showBalloonTip = true;

        /// <summary>
        /// Removing with a new delegate works because delegates compare equal when their target and
        /// method match.
        /// </summary>
        private void ni_Closed1(object sender, EventArgs e)
        {
            ni.BalloonTipClicked -= new EventHandler(ni_Click);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed1);
        }
        private void ni_Closed2(object sender, EventArgs e)
        {
            ni.BalloonTipClicked -= new EventHandler(ni_Click2);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed2);
        }
        private void ni_Closed3(object sender, EventArgs e)
        {
            ni.BalloonTipClicked -= new EventHandler(ni_Click3);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed3);
        }
        private void ni_Closed4(object sender, EventArgs e)
        {
            ni.BalloonTipClicked -= new EventHandler(ni_Click4);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed4);
        }

        private void ni_urlClosed(object sender, EventArgs e)
        {
            ni.BalloonTipClicked -= new EventHandler(ni_urlClick);
            ni.BalloonTipClosed -= new EventHandler(ni_urlClosed);
        }

        private void ni_Click(object sender, EventArgs e)
        {
            LoadAuthForm();

            ni.BalloonTipClicked -= new EventHandler(ni_Click);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed1);
        }

        /// <summary>
        /// sender is the NotifyIcon, and its Tag is the link ShowBalloon stored; the link text is
        /// passed as the argument of the started browser process.
        /// </summary>
        private void ni_urlClick(object sender, EventArgs e)
        {
            NotifyIcon item = sender as NotifyIcon;
            if (item != null && item.Tag != null)
                System.Diagnostics.Process.Start("IExplore.exe", item.Tag.ToString());

            ni.BalloonTipClicked -= new EventHandler(ni_urlClick);
            ni.BalloonTipClosed -= new EventHandler(ni_urlClosed);
        }

        /// <summary>
        /// The IsAuthenticateLoaded guard allows one authentication dialog at a time, and a second
        /// call only brings the open one forward. ShowDialog blocks until it closes. On a true
        /// result the username is cached, SignedOut is cleared and mapping restarts through
        /// App.Start(null, false).
        /// </summary>
        static void LoadAuthForm()
        {
            if (!ContextMenus.IsAuthenticateLoaded)
            {
                ContextMenus.IsAuthenticateLoaded = true;
                ContextMenus.AuthenticateADALForm = new AuthenticateADAL();

                ContextMenus.AuthenticateADALForm.Activate();
                    
                bool? dialogResult = ContextMenus.AuthenticateADALForm.ShowDialog();

                // The flag is cleared however the dialog ended, so a cancelled or closed dialog
                // does not keep later calls from opening a new one.
                ContextMenus.IsAuthenticateLoaded = false;
                if (dialogResult == true)
                {
                    CDMAuthHandler.SetLogonToCache(ContextMenus.AuthenticateADALForm.Username);
                    UserDetails.SignedOut = false;
                    App.Start(null, false);
                }
            }
            else
            {
                ContextMenus.AuthenticateADALForm.Activate();
            }
        }

        /// <summary>
        /// Same single-instance pattern for the manage-drives dialog. Exceptions from the dialog
        /// are swallowed so the guard flag is still reset. A true result restarts mapping with
        /// App.Start(null, true).
        /// </summary>
        private void ni_Click2(object sender, EventArgs e)
        {
            if (!ContextMenus.IsManageMyDrives)
            {
                ContextMenus.IsManageMyDrives = true;
                ContextMenus.ManageDriveForm = new ManageMyDrives();

                try
                {
                    bool isDialogResult;
                    bool? dialogResult = ContextMenus.ManageDriveForm.ShowDialog();
                    isDialogResult = dialogResult == true;
                    if (isDialogResult) { App.Start(null, true); }
                }
                catch
                {

                }

                ContextMenus.IsManageMyDrives = false;
            }
            else
            {
                ContextMenus.ManageDriveForm.Activate();
            }

            ni.BalloonTipClicked -= new EventHandler(ni_Click2);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed2);
        }

        /// <summary>
        /// Same single-instance pattern for the About dialog; its result has no effect.
        /// </summary>
        private void ni_Click3(object sender, EventArgs e)
        {
            if (!ContextMenus.IsAboutLoaded)
            {
                ContextMenus.IsAboutLoaded = true;
                ContextMenus.AboutForm = new FRM_About();

                try
                {
                    bool isDialogResult;
                    bool? dialogResult = ContextMenus.AboutForm.ShowDialog();
                    isDialogResult = dialogResult == true;
                    if (isDialogResult) { }
                }
                catch
                {

                }

                ContextMenus.IsAboutLoaded = false;
            }
            else
            {
                ContextMenus.AboutForm.Activate();
            }
            ni.BalloonTipClicked -= new EventHandler(ni_Click3);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed3);
        }
        /// <summary>
        /// Opens a fixed download page, then removes both handlers like the other click handlers.
        /// </summary>
        private void ni_Click4(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("IExplore.exe", "http://downloads.vendor.example?dl=1001");
            ni.BalloonTipClicked -= new EventHandler(ni_Click4);
            ni.BalloonTipClosed -= new EventHandler(ni_Closed4);
        }
        /// <summary>
        /// Order matters: exit wins, signout ends the tick early, and restart runs before stop
        /// within the same tick. stop is not cleared here, so Stop runs on every tick while it
        /// stays set, and its once flag limits the icon and balloon work to the first call.
        /// </summary>
        private void ChangeIcons_Tick(object sender, EventArgs e)
        {
            isMouseMove = true;
            if (isExit)
            {
                ni.Visible = false;
                // Environment.Exit ends the process directly, so Dispose is not reached on this
                // path.
                System.Environment.Exit(0);
            }
            else if (signout == true)
            {
                Signout();
                signout = false;
                return;
            }

            if (restart)
            {
                Restart();
                restart = false;
            }

            if (stop)
            {
                Stop(stopMsg, notificationType);
            }
            else
            {
                int driveCount = LANLALOR.CDM.Models.UserDetails.driveCount;
                int allMappings = LANLALOR.CDM.Models.MappingDataList.MappableDrivesCnt;
                // Runs only once every mappable drive is mapped and no site creation is pending.
                // E.g. 2 drives give "2 " + MenueT3 + "s " + MenueT4, while 0 drives fall back to
                // Messages.ErrorMsg or MenueT2.
                if (driveCount == allMappings && !isMysiteCreateInProgress)
                {
                    string driveDetailsMsg = (driveCount > 0 ? driveCount.ToString() + " " + Resource.MenueT3 + (driveCount > 1 ? "s" : "") + " " + Resource.MenueT4 :
                        string.IsNullOrEmpty(LANLALOR.CDM.Models.Messages.ErrorMsg) ? Resource.MenueT2 : LANLALOR.CDM.Models.Messages.ErrorMsg);
                    if (!string.IsNullOrEmpty(driveDetailsMsg))
                    {
                        ni.Text = ("CDM - " + driveDetailsMsg).TruncateLongString(63);

                        if (LANLALOR.CDM.Models.Balloon.notificationType == LANLALOR.CDM.Models.NotificationTypes.Mandatory || !LANLALOR.CDM.Models.Balloon.notificationType.IsSet(LANLALOR.CDM.Models.GeneralSettings.DisableNotifications))
                            if (showDriveDetails && PreviousDriveCount != allMappings && PreviousDriveCount != 0)
                            {
                                ni.ShowBalloonTip(1500, Resource.About_ProductName, driveDetailsMsg, ToolTipIcon.Info);
                                PreviousDriveCount = allMappings;

                                showDriveDetails = false;
                            }
                    }
                    ni.ContextMenuStrip = null;
                }

                if (isStopped)
                {

                    // The icon is chosen on the first stopped tick only. It is the error icon when
                    // showError is set or some drives are still unmapped, and the last frame
                    // otherwise.
                    if (stopOnce)
                    {
                        driveCount = LANLALOR.CDM.Models.UserDetails.driveCount;
                        allMappings = LANLALOR.CDM.Models.MappingDataList.MappableDrivesCnt;
                        if (showError || (driveCount < allMappings && !isMysiteCreateInProgress))
                            ni.Icon = Resources.ERROR;
                        else
                            ni.Icon = icons[10];
                    }
                    stopOnce = false;

                    if (LANLALOR.CDM.Models.Balloon.show)
                    {
                        ShowBalloon(LANLALOR.CDM.Models.Balloon.message, LANLALOR.CDM.Models.Balloon.notificationType, LANLALOR.CDM.Models.Balloon.title, LANLALOR.CDM.Models.Balloon.type, null);
                        LANLALOR.CDM.Models.Balloon.show = false;
                    }
                }
                else
                {
                    stopOnce = true;
                    if (LANLALOR.CDM.Models.Waiting.isInWaiting)
                    {
                        ni.Text = LANLALOR.CDM.Models.Waiting.message;
                        // After 20 s of waiting, every tick unmaps each drive letter that still
                        // exists, and a failure on one drive does not stop the others. After 90 s,
                        // waiting ends and App.Stop reports stop_1049.
                        if (LANLALOR.CDM.Models.Waiting.startWaitingDate.AddSeconds(20) < DateTime.Now)
                        {
                            try
                            {
                                foreach (MappingDataGeneric mdg in LANLALOR.CDM.Models.MappingDataList.AllMappings)
                                {
                                    try
                                    {
                                        if (Directory.Exists(mdg.driveLetter + ":"))
                                        {
                                            NetworkDrive np = new NetworkDrive();
                                            np.LocalDrive = mdg.driveLetter;
                                            np.DriveLabel = mdg.driveLabel;
                                            np.UnMapDrive(mdg.isConverged, mdg.createAsFolder, mdg.addToQuickAccess, false);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CdmLogger.Log.Entry(30102, EventLogEntryType.Error, false, ex.Message);
                            }
                        }


                        if (LANLALOR.CDM.Models.Waiting.startWaitingDate.AddSeconds(90) < DateTime.Now)
                        {
                            LANLALOR.CDM.Models.Waiting.isInWaiting = false;
                            FENDAVIO.App.Stop(Resource.stop_1049, LANLALOR.CDM.Models.NotificationTypes.Error);
                        }
                    }
                    else
                    {
                        string instance = Resource.MenueT6;
                        // A site licence replaces the MenueT6 fallback with "initialising" when no
                        // current message is set.
                        if (LANLALOR.CDM.Models.GeneralSettings.IsSiteLicence)
                            instance = "initialising";
                        ni.Text = AssemblyAccessor.AssemblyProduct + ", " + (string.IsNullOrEmpty(LANLALOR.CDM.Models.Messages.CurrentMsg) ? instance : LANLALOR.CDM.Models.Messages.CurrentMsg);
                    }

                    // Frames 0 to 10 show at 150 ms each. Reaching 11 steps back to 10 while
                    // lastFrameHoldTicks counts from 0 to 5. So frame 10 stays up for 6 ticks,
                    // about 900 ms, before the cycle restarts at 0.
                    ni.Icon = icons[currentIcon];
                    currentIcon++;
                    if (currentIcon == icons.Length)
                    {
                        if (lastFrameHoldTicks < 5)
                        {
                            currentIcon--;
                            lastFrameHoldTicks++;
                        }
                        else
                        {
                            lastFrameHoldTicks = currentIcon = 0;
                            evenCycle = !evenCycle;
                        }
                    }

                    if (LANLALOR.CDM.Models.Balloon.show)
                    {
                        // The running-state balloon passes Balloon.link, while the stopped-state
                        // call passes null, so only this one can open a link on click.
                        ShowBalloon(LANLALOR.CDM.Models.Balloon.message, LANLALOR.CDM.Models.Balloon.notificationType, LANLALOR.CDM.Models.Balloon.title, LANLALOR.CDM.Models.Balloon.type, LANLALOR.CDM.Models.Balloon.link);
                        LANLALOR.CDM.Models.Balloon.show = false;
                    }
                }
            }
        }
        
        private void Signout()
        {
            // Signing out only swaps in a fresh non-debug menu.
            ni.ContextMenuStrip = new ContextMenus().Create(false);
        }

        /// <summary>
        /// The timers are disposed first, so no tick touches the disposed icon. Hiding the icon
        /// before disposing clears it from the tray at once.
        /// </summary>
        public void Dispose()
        {
            ChangeIcons.Dispose();
            timerRetry.Dispose();
            ni.Visible = false;
            ni.Dispose();
        }
    }
}
