#pragma warning disable CS8632
#define AllowCustomDrives

using LANLALOR.CDM.Models;
using FENDAVIO.Helper;
using FENDAVIO.Model;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static FENDAVIO.Helper.FlagsHelper;
using static TelmeMex.Network.NetworkDrive;
using DriveType = LANLALOR.CDM.Models.DriveType;

namespace FENDAVIO
{
    /// <summary>
    /// Interaction logic for ManageMyDrives.xaml
    /// </summary>
    public partial class ManageMyDrives : Window
    {
        private List<ComboData> ListData;

        #region Data Bindings ObservableCollection


        private ObservableCollection<FENDAVIO.Model.ListViewData> drives;
        private ObservableCollection<CustomListViewData> customDrives;



        #endregion

        private List<MappingDataGeneric> drivesToUnMap = new List<MappingDataGeneric>();
        public static bool isFirst = false;
        private static Window firstWindow;
        private static string defaultFriendlyName = FENDAVIO.Language.Resource.Manage_FriendlyName;

        private static string defaultTxtSite = FENDAVIO.Language.Resource.Manage_TxtSite;

        private static string lastSiteDropdown = null;


        private static List<LANLALOR.CDM.Models.SPSite> spSites = null;
        private static List<LANLALOR.CDM.Models.SPSite> spSitesFull = null;
        private static List<LANLALOR.CDM.Models.SPSite> msTeams = null;
        private static List<LANLALOR.CDM.Models.SPSite> AllMappableSites = new();


        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);
        // if a drive letter is removed, I want to add the drive letter to the list so that when Apply is hit, the drive letter is also removed from the system.

        // Using this enum to identify the drive type selected in the drop down
        private DriveMapType _driveMapType = DriveMapType.None;

        private bool editMode = false;

        public ManageMyDrives()
        {
            InitializeComponent();

            if (isFirst)
            {
                firstWindow.Focusable = true;
                this.Close();
            }
            isFirst = true;
            firstWindow = this;

            drives = new ObservableCollection<FENDAVIO.Model.ListViewData>();
            customDrives = new ObservableCollection<CustomListViewData>();
            getDriveList();
            CbDriveLetter.Items.Clear(); // clearing sample contents before initializing
            populateDriveTypeOptions();
            CbDriveLetter.Items.Clear(); // clearing sample contents before initializing
            CbLibraryDropDown.Items.Clear(); // clearing sample contents before initializing
            defaultInputs();
            driveList.Items.Clear();
            driveList.ItemsSource = customDrives;

            MappedDrives(ShowMappedDriveType.OnlyWithAccess); //  initial load
        }
        private void MappedDrives(ShowMappedDriveType showType)
        {
            NetworkDriveList.Items.Clear();
            BttnUnmapOrphane.Visibility = Visibility.Hidden;
            if (ShowMappedDriveType.Orphaned == showType)
            {
                try
                {
                    DriveInfo[] AllDrives = DriveInfo.GetDrives();

                    if (AllDrives != null)
                    {
                        foreach (var disk in AllDrives)
                        {
                            if (disk.DriveType == System.IO.DriveType.Fixed || disk.DriveType == System.IO.DriveType.NoRootDirectory)
                            {
                                var drive = TelmeMex.Network.NetworkDrive.VDGetDriveMapping(disk.Name[0]);

                                if (drive.StartsWith(GeneralSettings.convergedPath, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var result = LANLALOR.CDM.Models.MappingDataList.AllMappings.Count(d => d.driveLetter == string.Format($"{disk.Name[0]}"));
                                    // mark it in an other list for Unmapping as ALL other mapped drives were discovered through LANLALOR Data or the Network
                                    if (result == 0)
                                    {
                                        NetworkDriveList.Items.Add(new FENDAVIO.Model.ListViewData(disk.Name, drive, FriendlyNameForDriveType(DriveType.GenericConverge), DriveType.GenericConverge));
                                    }
                                }
                            }
                            else if (disk.DriveType == System.IO.DriveType.Network)
                            {
                                var result = LANLALOR.CDM.Models.MappingDataList.AllMappings.Count(d => d.driveLetter == string.Format($"{disk.Name[0]}"));

                                // mark it in an other list for Unmapping as ALL other mapped drives were discovered through LANLALOR Data or the Network
                                if (result == 0)
                                {
                                    var drive = TelmeMex.Network.NetworkDrive.VDGetDriveMapping(disk.Name[0]);
                                    NetworkDriveList.Items.Add(new FENDAVIO.Model.ListViewData(disk.Name, drive, FriendlyNameForDriveType(DriveType.GenericNetwork), DriveType.GenericNetwork));
                                }
                            }

                        }
                    }
                }
                catch (ManagementException) { }

                NetworkDriveAll.TextDecorations = TextDecorations.Underline;
                NetworkDriveAll.Foreground = new SolidColorBrush(Colors.Blue);
                NetworkDriveBlocked.TextDecorations = TextDecorations.Underline;
                NetworkDriveBlocked.Foreground = new SolidColorBrush(Colors.Blue);
                NetworkDriveAllowed.TextDecorations = TextDecorations.Underline;
                NetworkDriveAllowed.Foreground = new SolidColorBrush(Colors.Blue);
                NetworkDriveOrphaned.TextDecorations = null;
                NetworkDriveOrphaned.Foreground = new SolidColorBrush(Colors.Gray);

            }
            else
            {
                var addedBlockList = new List<string>();
                foreach (var driveMap in LANLALOR.CDM.Models.MappingDataList.AllMappings)
                {
                    switch (showType)
                    {
                        case ShowMappedDriveType.OnlyWithAccess:
                            if (driveMap.driveStatus != DriveStatus.Restricted && !driveMap.isCustomDrive)
                                NetworkDriveList.Items.Add(new FENDAVIO.Model.ListViewData(driveMap.driveLetter, string.Format($"{driveMap.primaryWebUrl}"), FriendlyNameForDriveType(driveMap.driveType), driveMap.driveType));

                            NetworkDriveAll.TextDecorations = TextDecorations.Underline;
                            NetworkDriveAll.Foreground = new SolidColorBrush(Colors.Blue);
                            NetworkDriveBlocked.TextDecorations = TextDecorations.Underline;
                            NetworkDriveBlocked.Foreground = new SolidColorBrush(Colors.Blue);
                            NetworkDriveAllowed.TextDecorations = null;
                            NetworkDriveAllowed.Foreground = new SolidColorBrush(Colors.Gray);
                            NetworkDriveOrphaned.TextDecorations = TextDecorations.Underline;
                            NetworkDriveOrphaned.Foreground = new SolidColorBrush(Colors.Blue);
                            break;

                        case ShowMappedDriveType.OnlyWithBlocked:
                            if (driveMap.driveStatus == DriveStatus.Restricted && !driveMap.isCustomDrive)
                            {
                                NetworkDriveList.Items.Add(new FENDAVIO.Model.ListViewData(driveMap.driveLetter, string.Format($"{driveMap.primaryWebUrl}"), FriendlyNameForDriveType(driveMap.driveType), driveMap.driveType));
                                addedBlockList.Add(driveMap.driveLetter);
                            }

                            NetworkDriveAll.TextDecorations = TextDecorations.Underline;
                            NetworkDriveAll.Foreground = new SolidColorBrush(Colors.Blue);
                            NetworkDriveBlocked.TextDecorations = null;
                            NetworkDriveBlocked.Foreground = new SolidColorBrush(Colors.Gray);
                            NetworkDriveAllowed.TextDecorations = TextDecorations.Underline;
                            NetworkDriveAllowed.Foreground = new SolidColorBrush(Colors.Blue);
                            NetworkDriveOrphaned.TextDecorations = TextDecorations.Underline;
                            NetworkDriveOrphaned.Foreground = new SolidColorBrush(Colors.Blue);
                            break;

                        case ShowMappedDriveType.All:
                            if (!driveMap.isCustomDrive)
                                NetworkDriveList.Items.Add(new FENDAVIO.Model.ListViewData(driveMap.driveLetter, string.Format($"{driveMap.primaryWebUrl}"), FriendlyNameForDriveType(driveMap.driveType), driveMap.driveType));

                            NetworkDriveAll.TextDecorations = null;
                            NetworkDriveAll.Foreground = new SolidColorBrush(Colors.Gray);
                            NetworkDriveBlocked.TextDecorations = TextDecorations.Underline;
                            NetworkDriveBlocked.Foreground = new SolidColorBrush(Colors.Blue);
                            NetworkDriveAllowed.TextDecorations = TextDecorations.Underline;
                            NetworkDriveAllowed.Foreground = new SolidColorBrush(Colors.Blue);
                            NetworkDriveOrphaned.TextDecorations = TextDecorations.Underline;
                            NetworkDriveOrphaned.Foreground = new SolidColorBrush(Colors.Blue);
                            break;
                    }
                }

                if (showType == ShowMappedDriveType.OnlyWithBlocked && !String.IsNullOrEmpty(GeneralSettings.ManageDriveBlockDriveList))
                {
                    var blocklist = GeneralSettings.ManageDriveBlockDriveList.Split(',');
                    foreach (var blockedDrive in blocklist)
                    {
                        if (!String.IsNullOrEmpty(blockedDrive.Trim()))
                        {
                            var validDrive = blockedDrive.ToUpperInvariant().Trim()[0];
                            if (!addedBlockList.Contains(string.Format($"{validDrive}")))
                            {
                                // This is a drive letter the LANLALOR Conductor has blocked from mapping through LANLALOR.  Add it to the list.
                                NetworkDriveList.Items.Add(new FENDAVIO.Model.ListViewData(string.Format($"{validDrive}"), FENDAVIO.Language.Resource.Manage_Blocked ?? "", FENDAVIO.Language.Resource.Manage_Blocked ?? "" , DriveType.Blocked));
                                addedBlockList.Add(string.Format($"{validDrive}"));
                            }
                        }
                    }
                }
            }
        }
        private string FriendlyNameForDriveType(DriveType dt) {
            string f = string.Empty;
            switch (dt)
            {
                case DriveType.ExternalOneDrive:
                    f = FENDAVIO.Language.Resource.Manage_DriveTypeEOD;
                    break;
                case DriveType.GenericConverge:
                    f = FENDAVIO.Language.Resource.Manage_DriveTypeCon;
                    break;
                case DriveType.GenericNetwork:
                    f = FENDAVIO.Language.Resource.Manage_DriveTypeNetwork;
                    break;
                case DriveType.MSTeamConverge:
                    f = FENDAVIO.Language.Resource.Manage_DriveTypeTeams;
                    break;
                case DriveType.MyOneDrive:
                    f = FENDAVIO.Language.Resource.Manage_DriveTypeOD;
                    break;
                case DriveType.SharePointSiteConverge:
                    f = FENDAVIO.Language.Resource.Manage_DriveTypeSite;
                    break;
                case DriveType.SharePointStatic:
                    f = FENDAVIO.Language.Resource.Manage_DriveTypeSP;
                    break;

            }
            return f;
        }
        public List<CustomListViewData> CustomDrives()
        {
            List<CustomListViewData> drives = new List<CustomListViewData>();
            drives.Add(new CustomListViewData());
            return drives;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            isFirst = false;
        }
#region event handlers
        private void TxtFriendlyName_Click(object sender, MouseButtonEventArgs e)
        {
            if (TxtFriendlyName.Text == defaultFriendlyName)
            {
                TxtFriendlyName.Text = "";
                TxtFriendlyName.Foreground = new SolidColorBrush(Colors.Black);
            }
            if (TxtODFriendlyName.Text == defaultFriendlyName)
            {
                TxtODFriendlyName.Text = "";
                TxtODFriendlyName.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void TxtSite_Click(object sender, MouseButtonEventArgs e)
        {
            if (TxtSite.Text == defaultTxtSite)
            {
                TxtSite.Text = "";
                TxtSite.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void driveUrlMessage(string message, bool isError = false)
        {
            DriveUrlCheckMessage.Text = message;
            if (isError)
                DriveUrlCheckMessage.Foreground = new SolidColorBrush(Colors.Red);
            else
                DriveUrlCheckMessage.Foreground = new SolidColorBrush(Colors.Green);
            DriveUrlCheckMessage.Visibility = Visibility.Visible;
        }
        private bool validateUrlFormat()
        {
            try
            {
                if (TxtSite.Text == defaultTxtSite || string.IsNullOrEmpty(TxtSite.Text))
                {
                    BttnAdd.Visibility = Visibility.Hidden;
                    return false;
                }

                var isValidURL = Uri.IsWellFormedUriString(HttpUtility.UrlEncode(TxtSite.Text), UriKind.RelativeOrAbsolute);
                if (!isValidURL)
                {
                    driveUrlMessage(FENDAVIO.Language.Resource.Manage_EnterURL, true);
                    return false;
                }

                if (!TxtSite.Text.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    driveUrlMessage(FENDAVIO.Language.Resource.Manage_URLBeginWith, true);
                    return false;
                }

                    if (!new Uri(TxtSite.Text).Host?.EndsWith(LANLALOR.CDM.Models.AzureEndpoints.SharePointDefaultEndpoint.Host, StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    driveUrlMessage(FENDAVIO.Language.Resource.Manage_SPURL, true);
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void ShowHideAdd()
        {
            // Show / Hide Add Button
            switch (_driveMapType)
            {
                case DriveMapType.Selection:
                    if (!string.IsNullOrEmpty(CbDriveLetter.SelectedValue?.ToString())
                        && !string.IsNullOrEmpty(CbSiteDropDown.SelectedValue?.ToString())
                        && !(BttnSave.Visibility == Visibility.Visible))
                    {
                        var selectedSiteItem = (ComboData)CbSiteDropDown.SelectedItem;
                        SPSite selectedSite = null;
                        if (selectedSiteItem != null)
                            selectedSite = Enumerable.FirstOrDefault(AllMappableSites, s
                                => s.id.Equals(selectedSiteItem.Id));

                        if (selectedSite == null)
                            BttnAdd.Visibility = Visibility.Hidden;
                        else
                        {
                            ButtonDisplay();
                        }
                    }
                    else
                        BttnAdd.Visibility = Visibility.Hidden;
                    break;
                case DriveMapType.Converged:
                    if (!string.IsNullOrEmpty(CbDriveLetter.SelectedValue?.ToString()) && ConvergedDropDown.SelectedIndex > 0)
                    {
                        ButtonDisplay();
                    }
                    else
                        BttnAdd.Visibility = Visibility.Hidden;
                    break;
                case DriveMapType.Mannual:
                    var isDriveUrlFormatValid = validateUrlFormat();
                    if (isDriveUrlFormatValid)
                    {
                        driveUrlMessage("", false);
                        if (!string.IsNullOrEmpty(CbDriveLetter.SelectedValue?.ToString()))
                        {
                            ButtonDisplay();
                        }
                        else
                            BttnAdd.Visibility = Visibility.Hidden;
                    }
                    else
                        BttnAdd.Visibility = Visibility.Hidden;
                    break;
                case DriveMapType.OneDrive:
                    if (!string.IsNullOrEmpty(CbDriveLetter.SelectedValue?.ToString()))
                    {
                        ButtonDisplay();
                    }
                    break;
                case DriveMapType.Shortcuts:
                    if (!string.IsNullOrEmpty(CbDriveLetter.SelectedValue?.ToString()))
                    {
                        ButtonDisplay();
                    }
                    break;
                case DriveMapType.None:
                    BttnAdd.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void ButtonDisplay()
        {
            if (editMode)
            {
                BttnAdd.Visibility = Visibility.Hidden;
                BttnRemove.Visibility = Visibility.Visible;
                BttnSave.Visibility = Visibility.Visible;
                BttnUnmapOrphane.Visibility = Visibility.Hidden;
            }
            else
            {
                BttnAdd.Visibility = Visibility.Visible;
                BttnRemove.Visibility = Visibility.Hidden;
                BttnSave.Visibility = Visibility.Hidden;
                BttnUnmapOrphane.Visibility = Visibility.Hidden;
            }
        }
#endregion
#region load, delete, save
        private void getDriveList() // Custom Drive Startup
        {
            List<CustomListViewData> clv = Task.Run(() => MappingHandler.getCustomDrives()).ConfigureAwait(false).GetAwaiter().GetResult();
            if (clv != null)
            {
                foreach (var clv_ in clv)
                {
                    // If the Drive Letter is in use, remove it from the custom drive list
                    if (UserDetails.RawMappedDrives.Any(x => x.RawValue.ToLowerInvariant()[0] == clv_.Drive.ToLowerInvariant()[0] && !x.RawValue.EndsWith("CustomDrive", StringComparison.InvariantCultureIgnoreCase)))
                        clv_.Drive = "?";
                    customDrives.Add(clv_);
                    driveList.Items.Add(clv_);
                }
            }
        }


        private void ChangeDrives()
        {

            #region CreateAPICall
            CustomListResponse[] customListResponse = new CustomListResponse[customDrives.Count()];


            int i = 0;
            foreach (var item in customDrives)
            {
                customListResponse[i] = new CustomListResponse
                {
                    driveLetter = item.Drive,
                    friendlyName = item.FriendlyName,
                    library = item.Library,
                    libraryid = item.LibraryId,
                    site = item.Site,
                    siteid = item.SiteId,
                    webUrl = $"{item.WebUrl}",
                    DriveType = (int)item.DriveType
                };
                i++;
            }
            var saveResponse = new CustomListResponses
            {
                CustomDrives = customListResponse
            };

            saveResponse.username = UserDetails.Username;

#endregion
            try
            {
                DirectoryInfo di = Directory.CreateDirectory(Directory.GetParent(GeneralSettings.customDriveConfigPath).ToString());
                di.Refresh();
            }
            catch (Exception ex)
            {
                log.Entry(22222, EventLogEntryType.Warning, false, "Unable to create directory " + Directory.GetParent(GeneralSettings.customDriveConfigPath).ToString() + " with exception " + ex.Message);
            }

            //Convert to JSON object
            using (StreamWriter sw = new StreamWriter(GeneralSettings.customDriveConfigPath, false)) //APPDATA
            {
                var ser = new JavaScriptSerializer();
                ser.MaxJsonLength = Int32.MaxValue;
                string d = ser.Serialize(saveResponse);
                sw.WriteLine(d);
            }

            Task.Run(() => OneDriveHandler.SaveCustomDrives(saveResponse)).ConfigureAwait(false).GetAwaiter().GetResult();
            return;

        }

        private bool shouldShowConvergeType(string forceId, DriveType type)
        {
            string id = String.Empty;
            if (type == DriveType.ShortcutConverge) id = "[shortcuts]";
            if (type == DriveType.MSTeamConverge) id = "[teamsites]";
            else if (type == DriveType.SharePointSiteConverge) id = "[sharepointsites]";
            else if (type == DriveType.SharePointFullConverge) id = "[fullconverge]";

            if (string.IsNullOrEmpty(id)) return false;
            else if (forceId == id) return true;
            else if (customDrives.Any(x =>
                x.DriveType == DriveMapType.Converged
                && x.SiteId.Equals(id, StringComparison.InvariantCultureIgnoreCase)))
                return false;
            else if (Enumerable.Any(LANLALOR.CDM.Models.MappingDataList.AllMappings, x => x.driveType == type)) return false;
            else if (Enumerable.Any(LANLALOR.CDM.Models.MappingDataList.AllMappings, x => x.driveType == DriveType.SharePointFullConverge)) return false;
            else if (customDrives.Any(x =>
                x.DriveType == DriveMapType.Converged
                && x.SiteId.Equals("[fullconverge]", StringComparison.InvariantCultureIgnoreCase)))

                return false;

            // [sharepointsites] and [teamsites]
            var result = (type == DriveType.SharePointFullConverge)
            && (customDrives.Any(x =>
                x.DriveType == DriveMapType.Converged
                && x.SiteId.Equals("[teamsites]", StringComparison.InvariantCultureIgnoreCase))
            || Enumerable.Any(LANLALOR.CDM.Models.MappingDataList.AllMappings, x => x.driveType == DriveType.MSTeamConverge))
            && (customDrives.Any(x =>
                x.DriveType == DriveMapType.Converged
                && x.SiteId.Equals("[sharepointsites]", StringComparison.InvariantCultureIgnoreCase))
            || Enumerable.Any(LANLALOR.CDM.Models.MappingDataList.AllMappings, x => x.driveType == DriveType.SharePointSiteConverge));
            if (result) return false;

            return true;
        }
        private void populateConvergeTypes(string forceId = null)
        {
            ConvergedDropDown.ItemsSource = null;

            List<ComboData> CDList = new List<ComboData>();
            CDList.Insert(0, new ComboData { Id = "0", Value = FENDAVIO.Language.Resource.Manage_ConvergeType });
            int offset = 0;

            if (shouldShowConvergeType(forceId, DriveType.MSTeamConverge))
            {
                offset++;
                CDList.Insert(offset, new ComboData { Id = "[teamsites]", Value = FENDAVIO.Language.Resource.Manage_Teams });
            }
            if (shouldShowConvergeType(forceId, DriveType.SharePointSiteConverge))
            {
                offset++;
                CDList.Insert(offset, new ComboData { Id = "[sharepointsites]", Value = FENDAVIO.Language.Resource.Manage_SPSites });
            }
            if (shouldShowConvergeType(forceId, DriveType.SharePointFullConverge))
            {
                offset++;
                CDList.Insert(offset, new ComboData { Id = "[fullconverge]", Value = FENDAVIO.Language.Resource.Manage_BothTeamsSPSites });
            }
            if (offset == 0)
            {
                ConvergedDropDown.Items.Add(FENDAVIO.Language.Resource.Manage_ConvergeNoneAvailable);
            }
            else
            {
                ConvergedDropDown.Items.Clear();
                ConvergedDropDown.ItemsSource = CDList;
                ConvergedDropDown.DisplayMemberPath = "Value";
                ConvergedDropDown.SelectedValuePath = "Id";
            }
        }

        private void populateDriveTypeOptions()
        {
            //Type of drive options
            CBTypeOfDrive.ItemsSource = null;
            List<ComboData> list = new List<ComboData>();
            list.Insert(0, new ComboData { Id = "0", Value = FENDAVIO.Language.Resource.Manage_SelectDriveType });
            int offset = 0;

            if (FlagsHelper.IsSet(CustomDriveSettings.AllowOneDrive, GeneralSettings.CustomDriveSettings)) 
            {
                // Add OneDrive if this is the first I've seen it
                if (MappingDataList.AllMappings?.Any(x => x.driveType == DriveType.MyOneDrive) != true 
                    && customDrives?.Any(x=>x.DriveType == DriveMapType.OneDrive) != true)
                {
                    offset++;
                    list.Insert(offset, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_MyOD });
                }
            }

            if (FlagsHelper.IsSet(CustomDriveSettings.AllowShortcuts, GeneralSettings.CustomDriveSettings))
            {
                // Add Shortcuts if this is the first I've seen it
                if (MappingDataList.AllMappings?.Any(x => x.driveType == DriveType.ShortcutConverge) != true
                    && customDrives?.Any(x => x.DriveType == DriveMapType.Shortcuts) != true)
                {
                    offset++;
                    list.Insert(offset, new ComboData { Id = "2", Value = FENDAVIO.Language.Resource.Manage_Shortcuts });
                }
            }


            if (FlagsHelper.IsSet(CustomDriveSettings.AllowManual, GeneralSettings.CustomDriveSettings))
            {
                offset++;
                list.Insert(offset, new ComboData { Id = "3", Value = FENDAVIO.Language.Resource.Manage_SPSiteUrl });
            }

           if (FlagsHelper.IsSet(CustomDriveSettings.AllowConverged, GeneralSettings.CustomDriveSettings))
            {
                offset++;
                list.Insert(offset, new ComboData { Id = "4", Value = FENDAVIO.Language.Resource.Manage_Converge });
            }
            if (FlagsHelper.IsSet(CustomDriveSettings.AllowSelection, GeneralSettings.CustomDriveSettings))
            {
                offset++;
                list.Insert(offset, new ComboData { Id = "5", Value = FENDAVIO.Language.Resource.Manage_SPSiteList });
            }
            CBTypeOfDrive.Items.Clear();
            CBTypeOfDrive.ItemsSource = list;
            CBTypeOfDrive.DisplayMemberPath = "Value";
            CBTypeOfDrive.SelectedValuePath = "Id";
            CBTypeOfDrive.SelectedIndex = 0;
        }

        private void getAvailableDriveLetters()
        {
            ArrayList aList = new ArrayList(26);

            //  Adds A - Z to aList

            for (int i = 65; i < 91; i++)
            {
                aList.Add(Convert.ToChar(i));
            }

            if (!string.IsNullOrEmpty(GeneralSettings.ManageDriveBlockDriveList))
            {
                var blocklist = GeneralSettings.ManageDriveBlockDriveList.Split(',');
                foreach (var blockedDrive in blocklist)
                {
                    if (!string.IsNullOrEmpty(blockedDrive.Trim()))
                    {
                        var validDrive = blockedDrive.ToUpperInvariant().Trim()[0];
                        aList.Remove(validDrive);
                    }
                }
            }

            foreach (String s in Directory.GetLogicalDrives())
            {
                aList.Remove(s[0]);
            }
      
            foreach (var drives_ in customDrives)
            {
                if (!string.IsNullOrEmpty(drives_.Drive))
                    aList.Remove(drives_.Drive.ToCharArray()[0]);
            }

            foreach (var c in aList)
            {
                CbDriveLetter.Items.Add(c);
            } 
        }

        private async Task getSPSites(LANLALOR.CDM.Models.CacheRetrieval retrievalType)
        {
            log.Entry(39709);


            ListData = new List<ComboData>();
            if (Enumerable.Count(AllMappableSites) == 0)
            {
                var lanlalorId = Enumerable.FirstOrDefault(LANLALOR.CDM.Models.MappingDataList.AllMappings,
                            x => x.driveType == DriveType.IntunedWindowsSettings)
                        .lanlalorId;
                if (FlagsHelper.IsSet(ListConvergeSettings.TeamMembership, GeneralSettings.ListConvergeOptions))
                {
                    var teamResp = Task.Run(() => TeamSiteHandler.MSTeamConvergeDiscovery(retrievalType, lanlalorId)).ConfigureAwait(false).GetAwaiter().GetResult();
                    msTeams = teamResp?.Teams;
                    if (msTeams != null && msTeams.Count > 0)
                    {
                        foreach (var msTeam in msTeams)
                        {
                            try
                            {
                                if (!msTeam.MSTeamInfo.isJoined){
                                    continue;
                                }

                                AllMappableSites.Add(new LANLALOR.CDM.Models.SPSite
                                {
                                    description = msTeam.description,
                                    displayName = msTeam.displayName,
                                    id = msTeam.id,
                                    webUrl = msTeam.webUrl,
                                lanlalorFriendlyName = msTeam.lanlalorFriendlyName,
                                name = msTeam.lanlalorFriendlyName,
                                doclibs = msTeam.doclibs,
                                TypeOrigin = DriveType.MSTeamConverge,
                                MSTeamInfo = msTeam.MSTeamInfo,
                                webId = msTeam.webId,
                                webTemplate = msTeam.webTemplate
                            });

                            ListData.Add(new ComboData
                            {
                                Id = msTeam.id,
                                Value = $"{msTeam.displayName} ({msTeam.webUrl})",
                                Type = DriveType.MSTeamConverge
                            });

                            }
                            catch (Exception ex)
                            {
                            log.Entry(39710, System.Diagnostics.EventLogEntryType.Information, true, $" {msTeam.displayName} / {ex.Message}");
                        }
                        }
                    }
                    else
                    {
                        log.Entry(39711);
                    }
                }
                else
                {
                    var retVal = (await SharePointHandler.ConvergeAll(retrievalType, lanlalorId, DriveType.SharePointFullConverge));
                    spSitesFull = retVal?.Sites;
                    if (spSitesFull != null && spSitesFull.Count > 0)
                    {
                        foreach (var spSite in spSitesFull)
                        {
                            try
                            {
                                spSite.TypeOrigin = DriveType.SharePointFullConverge;
                                AllMappableSites.Add(spSite);

                                ListData.Add(new ComboData
                                {
                                    Id = spSite.id,
                                    Value = $"{spSite.displayName} ({spSite.webUrl})",
                                    Type = DriveType.SharePointSiteConverge
                                });
                            }
                            catch (Exception ex)
                            {
                                log.Entry(39712, System.Diagnostics.EventLogEntryType.Information, true, $" {spSite.displayName} / {ex.Message}");
                            }
                        }
                    }
                    else
                    {
                        log.Entry(39713);
                    }
                }
            }
            else
            {
                log.Entry(39714, System.Diagnostics.EventLogEntryType.Information, true, $" {AllMappableSites.Count()}");
                foreach (var site in AllMappableSites)
                {
                    log.Entry(39715, System.Diagnostics.EventLogEntryType.Information, true, $" {site.displayName}");
                    ListData.Add(new ComboData
                    {
                        Id = site.id,
                        Value = $"{site.displayName} ({site.webUrl})",
                        Type = site.TypeOrigin
                    });
                }
            }
            log.Entry(39716, System.Diagnostics.EventLogEntryType.Information, true, $" {AllMappableSites.Count()}");
            this.Dispatcher.Invoke(() =>
            {
                log.Entry(39717);

                // No sites available
                if (ListData != null && Enumerable.Count(ListData) == 0)
                {
                    log.Entry(39718);
                    try
                    {
                        List<ComboData> CDList = new List<ComboData>();
                        CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_NoDrivesTryRefresh ?? "" });
                        CbSiteDropDown.ItemsSource = null;
                        CbSiteDropDown.Items.Clear();
                        CbSiteDropDown.ItemsSource = CDList;
                        CbSiteDropDown.DisplayMemberPath = "Value";
                        CbSiteDropDown.SelectedValuePath = "Id";
                    }
                    catch (Exception ex)
                    {
                        log.Entry(39719, System.Diagnostics.EventLogEntryType.Information, true, $" {ex.Message}");
                    }
                }

                // Add data
                else
                {
                    log.Entry(39720);
                    try
                    {
                        var CDList = ListData.GroupBy(s => s.Value).Select(g => g.First()).OrderBy(s => s.Value).ToList();
                        CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_SelectSite ?? "" });
                        CbSiteDropDown.ItemsSource = null;
                        CbSiteDropDown.Items.Clear();
                        CbSiteDropDown.ItemsSource = CDList;
                        CbSiteDropDown.DisplayMemberPath = "Value";
                        CbSiteDropDown.SelectedValuePath = "Id";
                        CbSiteDropDown.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        log.Entry(39721, System.Diagnostics.EventLogEntryType.Information, true, $" {ex.Message}");
                    }
                }
                CbSiteDropDown.SelectedIndex = 0;
            });
        }
        private bool getSPLibraries(LANLALOR.CDM.Models.SPSite site)
        {
            if (site == null) 
            {
                var defaultSpDocLibsAll = new List<ComboData>();
                defaultSpDocLibsAll.Add(new ComboData { Id = "NA", Value = FENDAVIO.Language.Resource.Manage_NoDocLib ?? "" });
                CbLibraryDropDown.ItemsSource = defaultSpDocLibsAll;
                CbLibraryDropDown.DisplayMemberPath = "Value";
                CbLibraryDropDown.SelectedValuePath = "Id";
                return true;
            }

            if (!site.EvaluatedDocLib)
            {
                // GetSPDocLibs will update the SiteList as well
                site.doclibs = Task.Run(() => SharePointHandler.GetSPDocLibs(site)).ConfigureAwait(false).GetAwaiter().GetResult();
                site.EvaluatedDocLib = true;       
            }
            if (site.doclibs == null)
            {
                var spDocLibsAll = new List<ComboData>();
                spDocLibsAll.Add(new ComboData { Id = "NA", Value = FENDAVIO.Language.Resource.Manage_NoDocLib ?? "" });
                CbLibraryDropDown.ItemsSource = spDocLibsAll;
                CbLibraryDropDown.DisplayMemberPath = "Value";
                CbLibraryDropDown.SelectedValuePath = "Id";
                return true;
            }

            var spDocLibs = new List<ComboData>();
            foreach (var d in site.doclibs)
            {
                spDocLibs.Add(new ComboData { Id = d.id, Value = d.name ?? "" });
            }
            CbLibraryDropDown.ItemsSource = spDocLibs;
            CbLibraryDropDown.DisplayMemberPath = "Value";
            CbLibraryDropDown.SelectedValuePath = "Id";
            return true;
        }


        private bool getTeamChannels(SPSite site) // Manage My Drives - Change in Channel
        {            
            if (site == null)
            {
                var defaultTeamChannelsAll = new List<ComboData>();
                defaultTeamChannelsAll.Add(new ComboData { Id = "NA", Value = FENDAVIO.Language.Resource.Manage_NoDocLib ?? "" });
                CbLibraryDropDown.ItemsSource = defaultTeamChannelsAll;
                CbLibraryDropDown.DisplayMemberPath = "Value";
                CbLibraryDropDown.SelectedValuePath = "Id";
                return true;
            }

            if (!site.EvaluatedDocLib)
            {
                site.doclibs = Task.Run(() => TeamSiteHandler.GetChannelDrives(site.MSTeamInfo)).ConfigureAwait(false).GetAwaiter().GetResult();
                site.EvaluatedDocLib = true;
            }

            if (site.doclibs == null)
            {
                var spDocLibsAll = new List<ComboData>();
                spDocLibsAll.Add(new ComboData { Id = "NA", Value = FENDAVIO.Language.Resource.Manage_NoDocLib ?? "" });
                CbLibraryDropDown.ItemsSource = spDocLibsAll;
                CbLibraryDropDown.DisplayMemberPath = "Value";
                CbLibraryDropDown.SelectedValuePath = "Id";
                return true;
            }

            var spDocLibs = new List<ComboData>();
            foreach (var d in site.doclibs)
            {
                spDocLibs.Add(new ComboData { Id = d.id, Value = d.name ?? "" });
            }
            CbLibraryDropDown.ItemsSource = spDocLibs;
            CbLibraryDropDown.DisplayMemberPath = "Value";
            CbLibraryDropDown.SelectedValuePath = "Id";
            return true;
        }
#endregion

#region btn events
        private void BttnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BttnSave_Click(object sender, RoutedEventArgs e)
        {
            CustomListViewData lvc = (CustomListViewData)driveList.SelectedItem;

            // Make sure that the selected drive is actually known
            if (CbDriveLetter.SelectedValue?.ToString() ==  "?")
            {
                System.Windows.Forms.MessageBox.Show(FENDAVIO.Language.Resource.Manage_UnknownDLMsg, FENDAVIO.Language.Resource.Manage_UnknownDLTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            else
            {
                if (lvc != null)
                {
                    var isSaveSuccessful = false;
                    switch (_driveMapType)
                    {
                        case DriveMapType.Selection:
                            isSaveSuccessful = AddRowSelection(lvc);
                            break;

                        case DriveMapType.Converged:
                            isSaveSuccessful = AddRowConverged(lvc);
                            break;

                        case DriveMapType.Mannual:
                            isSaveSuccessful = AddRowManual(lvc);
                            break;

                        case DriveMapType.OneDrive:
                            isSaveSuccessful = AddOneDrive(lvc);
                            break;

                        case DriveMapType.Shortcuts:
                            isSaveSuccessful = AddShortcuts(lvc);
                            break;
                    }
                    if (isSaveSuccessful) customDrives.Remove(lvc);
                }
                defaultInputs();
                DefaultHideShow(ItemDisplay.Show);
                BttnRemove.Visibility = Visibility.Hidden;
                BttnSave.Visibility = Visibility.Hidden;
                ApplyBtnShow();
            }
        }
        private void ApplyBtnShow()
        {
#if AllowCustomDrives
            populateDriveTypeOptions();
#endif
            this.BttnApply.Visibility = Visibility.Visible;
            this.RememberToApply.Visibility = Visibility.Visible;
        }

        private void motherGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch
            {
            }
        }
#endregion
#region changeDisplay
        public void DefaultHideShow(ItemDisplay itemDisplay)
        {
            Visibility visib = System.Windows.Visibility.Hidden;
            if (itemDisplay == ItemDisplay.Show)
            {
                _driveMapType = DriveMapType.None;
                visib = System.Windows.Visibility.Visible;
                CBTypeOfDrive.SelectedIndex = 0;
                BttnAddDrive.IsEnabled = false;
            }
            TypeOfDriveLabel.Visibility = visib;
            CBTypeOfDrive.Visibility = visib;
            BttnAddDrive.Visibility = visib;
            DriveUrlCheckMessage.Visibility = Visibility.Hidden;
        }

        public void OneDriveHideShow(ItemDisplay itemDisplay)
        {
            Visibility visib = System.Windows.Visibility.Hidden;
            if (itemDisplay == ItemDisplay.Show)
            {
                _driveMapType = DriveMapType.OneDrive;
                visib = System.Windows.Visibility.Visible;
            }
            BttnBackToDefault.Visibility = visib;
            TxtODFriendlyName.Visibility = visib;
            CbDriveLetter.Visibility = visib;
            DriveLetterLabel.Visibility = visib;
            LODFriendlyName.Visibility = visib;
        }
        public void ConvergeHideShow(ItemDisplay itemDisplay)
        {
            Visibility visib = System.Windows.Visibility.Hidden;
            if (itemDisplay == ItemDisplay.Show)
            {
                _driveMapType = DriveMapType.Converged;
                visib = System.Windows.Visibility.Visible;
                ConvergedDropDown.SelectedIndex = 0;
            }
            BttnBackToDefault.Visibility = visib;
            TxtFriendlyName.Visibility = visib;
            CbDriveLetter.Visibility = visib;
            DriveLetterLabel.Visibility = visib;
            LFriendlyName.Visibility = visib;
            LConvergedDropDown.Visibility = visib;
            ConvergedDropDown.Visibility = visib;
        }
        public void SelectHideShow(ItemDisplay itemDisplay)
        {
            Visibility visib = System.Windows.Visibility.Hidden;
            if (itemDisplay == ItemDisplay.Show)
            {
                _driveMapType = DriveMapType.Selection;
                visib = System.Windows.Visibility.Visible;
            }
            else
            { 
                SelectLChannel.Visibility = visib;
            }
            BttnBackToDefault.Visibility = visib;
            CbSiteDropDown.Visibility = visib;
            SelectLLibrary.Visibility = visib;
            TxtFriendlyName.Visibility = visib;
            CbLibraryDropDown.Visibility = visib;
            DriveLetterLabel.Visibility = visib;
            CbDriveLetter.Visibility = visib;
            SelectLSite.Visibility = visib;
            LFriendlyName.Visibility = visib;
            btnRefresh.Visibility = visib;

        }

        public void ShortcutsHideShow(ItemDisplay itemDisplay)
        {
            Visibility visib = System.Windows.Visibility.Hidden;
            if (itemDisplay == ItemDisplay.Show)
            {
                _driveMapType = DriveMapType.Shortcuts;
                visib = System.Windows.Visibility.Visible;
            }
            BttnBackToDefault.Visibility = visib;
            TxtODFriendlyName.Visibility = visib;
            CbDriveLetter.Visibility = visib;
            DriveLetterLabel.Visibility = visib;
            LODFriendlyName.Visibility = visib;
        }
        public void ManualHideShow(ItemDisplay itemDisplay)
        {
            Visibility visib = System.Windows.Visibility.Hidden;
            if (itemDisplay == ItemDisplay.Show)
            {
                _driveMapType = DriveMapType.Mannual;
                visib = System.Windows.Visibility.Visible;
            }
            BttnBackToDefault.Visibility = visib;
            TxtFriendlyName.Visibility = visib;
            CbDriveLetter.Visibility = visib;
            DriveLetterLabel.Visibility = visib;
            LFriendlyName.Visibility = visib;

            SelectLSite.Visibility = visib;
            TxtSite.Visibility = visib;
        }

        private void defaultInputs()
        {
            //Hide Default Buttons
            BttnAdd.Visibility = Visibility.Hidden;
            BttnUnmapOrphane.Visibility = Visibility.Hidden;


            //Reset ComboBox Combo boxes dropdown values
            CbDriveLetter.Items.Clear();
            CbLibraryDropDown.ItemsSource = null;

            //Reset TextBoxes
            TxtFriendlyName.Text = defaultFriendlyName;
            TxtFriendlyName.Foreground = new SolidColorBrush(Colors.Gray);

            TxtODFriendlyName.Text = defaultFriendlyName;
            TxtODFriendlyName.Foreground = new SolidColorBrush(Colors.Gray);

            TxtSite.Text = defaultTxtSite;
            TxtSite.Foreground = new SolidColorBrush(Colors.Gray);

            //Set all objects invisible
            ShortcutsHideShow(ItemDisplay.Hide);
            ManualHideShow(ItemDisplay.Hide);
            SelectHideShow(ItemDisplay.Hide);
            ConvergeHideShow(ItemDisplay.Hide);
            OneDriveHideShow(ItemDisplay.Hide);

            //Call Functions Accordingly
            getAvailableDriveLetters();
            populateConvergeTypes();
        }

        private async void RunSPRefresh(LANLALOR.CDM.Models.CacheRetrieval retrievalType)
        {
            //Default anything during loading
            var CDList = new List<ComboData>();
            CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_RetrievingDrives });
            CbSiteDropDown.ItemsSource = null;
            CbSiteDropDown.Items.Clear();
            CbSiteDropDown.ItemsSource = CDList;
            CbSiteDropDown.DisplayMemberPath = "Value";
            CbSiteDropDown.SelectedValuePath = "Id";
            btnRefresh.IsEnabled = false;
            CbSiteDropDown.SelectedIndex = 0;
            CbSiteDropDown.IsEnabled = false;
            log.Entry(39722);

            await Task.Run(() => getSPSites(retrievalType));
            log.Entry(39723);

            btnRefresh.IsEnabled = true;
        }

        private void btnRefreshSPList_Click(object sender, RoutedEventArgs e)
        {
            log.Entry(39724);
            AllMappableSites = new List<LANLALOR.CDM.Models.SPSite>();

            // This should ONLY be called if something wasn't returned in the Team or Converged list.
            RunSPRefresh(LANLALOR.CDM.Models.CacheRetrieval.WithoutCache);
        }

        private void BttnAdd_Click(object sender, RoutedEventArgs e)
        {
            //Make sure there are no conflicts
            int drive = (from l in (from l in driveList.Items.Cast<CustomListViewData>() where l.Drive.Equals(CbDriveLetter.SelectedValue?.ToString()) select l).ToList() select l).Count();
            if (drive == 0) //no conflicts
            {
                var isSaveSuccessful = false;
                switch (_driveMapType)
                {
                    case DriveMapType.Selection:
                        isSaveSuccessful = AddRowSelection();
                        break;

                    case DriveMapType.Converged:
                        isSaveSuccessful = AddRowConverged();
                        break;

                    case DriveMapType.Mannual:
                        isSaveSuccessful = AddRowManual();
                        break;

                    case DriveMapType.OneDrive:
                        isSaveSuccessful = AddOneDrive();
                        break;

                    case DriveMapType.Shortcuts:
                        isSaveSuccessful = AddShortcuts();
                        break;
                }
                if (isSaveSuccessful)
                {
                    ApplyBtnShow();
                    defaultInputs();
                    DefaultHideShow(ItemDisplay.Show);
                    BttnApply.Focus();
                }
            }
            else
                System.Windows.Forms.MessageBox.Show(CbDriveLetter.SelectedValue?.ToString() + " " + FENDAVIO.Language.Resource.Manage_AlreadyInUse, FENDAVIO.Language.Resource.Manage_DriveExistsTitle, System.Windows.Forms.MessageBoxButtons.OK);

        }

        private void BttnRemove_Click(object sender, RoutedEventArgs e)
        {
            CustomListViewData lvc = (CustomListViewData)driveList.SelectedItem;
            if (lvc != null)
            {
                customDrives.Remove(lvc);
                driveList.ItemsSource = customDrives;

             var mydata = new LANLALOR.CDM.Models.MappingDataGeneric()
             {
                 driveLabel = lvc.FriendlyName,
                  driveLetter = lvc.Drive,
                  primaryWebUrl = lvc.WebUrl
             };
             if (lvc.DriveType == DriveMapType.Converged || lvc.DriveType == DriveMapType.Shortcuts)
                 mydata.isConverged = true;
             drivesToUnMap.Add(mydata);
            }
            defaultInputs();
            DefaultHideShow(ItemDisplay.Show);
            BttnRemove.Visibility = Visibility.Hidden;
            BttnSave.Visibility = Visibility.Hidden;

            ApplyBtnShow();
        }
#endregion

#region AddDriveActions
        private bool AddRowManual(CustomListViewData lvc = null)
        {
            SPSite spSite;
            string selectedDrive, spFriendlyName, spLibrary;
            Uri url;
            try
            {
                // AllMappableSites or an SP wide search will return Site data
                Uri user = new Uri(TxtSite.Text);
                spSite = Task.Run(() => SharePointHandler.SPSiteByPathDiscovery(user, LANLALOR.CDM.Models.CacheRetrieval.WithoutCache, true)).ConfigureAwait(false).GetAwaiter().GetResult();
                if (spSite == null)
                {
                    driveUrlMessage(FENDAVIO.Language.Resource.Manage_SPNotFound, true);
                    return false;
                }
                else if (!FlagsHelper.IsSet(LANLALOR.CDM.Models.CustomDriveSettings.AllowManualWithoutDocLib, GeneralSettings.CustomDriveSettings) && (spSite.doclibs == null))
                {
                    driveUrlMessage(FENDAVIO.Language.Resource.Manage_MissingDocLib, true);
                    return false;
                }

                selectedDrive = CbDriveLetter.SelectedValue?.ToString();
                spFriendlyName = (TxtFriendlyName.Text.Equals(FENDAVIO.Language.Resource.Manage_FriendlyName)) ? null : TxtFriendlyName.Text;
                string libraryid = String.Empty;
                spLibrary = String.Empty;
                url = new Uri(spSite.webUrl);

                //mapped a link not to a site that has doclibs
                if (spSite.doclibs != null)
                {
                    libraryid = spSite.doclibs.FirstOrDefault().id;
                    spLibrary = spSite.doclibs.FirstOrDefault().name;
                    url = new Uri(spSite.doclibs.Where(l => l.id.Equals(libraryid)).FirstOrDefault().webUrl + spSite.doclibs.Where(l => l.id.Equals(libraryid)).FirstOrDefault().deepLinkPath?.Trim(':'));
                }
                customDrives.Add(new CustomListViewData
                {
                    Drive = selectedDrive,
                    Site = spSite.displayName + " (" + spSite.webUrl + ")",
                    FriendlyName = spFriendlyName,
                    WebUrl = url,
                    SiteId = spSite.id,
                    LibraryId = libraryid,
                    Library = spLibrary,
                    DriveType = DriveMapType.Mannual
                });
                if (lvc != null) drivesToUnMap.Add(new MappingDataGeneric { driveLabel = lvc.FriendlyName, driveLetter = lvc.Drive, primaryWebUrl = lvc.WebUrl });
                driveList.ItemsSource = customDrives;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                driveUrlMessage(FENDAVIO.Language.Resource.Manage_NoEval, true);
                return false;
            }
            return true;
        }

        private bool AddShortcuts(CustomListViewData lvc = null)
        {
            string siteId = "[shortcuts]";
            var site = FENDAVIO.Language.Resource.Manage_Shortcuts;

            string drive, id, friendlyName, link;
            try
            {
                drive = CbDriveLetter.SelectedValue?.ToString();
                id = siteId;
                friendlyName = (TxtODFriendlyName.Text.Equals(FENDAVIO.Language.Resource.Manage_FriendlyName)) ? null : TxtODFriendlyName.Text;
                link = null;
                try
                {
                    link = Task.Run(() => OneDriveHandler.GetTenant()).ConfigureAwait(false).GetAwaiter().GetResult();
                    link = link.Split('.')[0] + "." + LANLALOR.CDM.Models.AzureEndpoints.SharePointDefaultEndpoint.Host + "/";
                }
                catch (Exception ex) { }
                if (String.IsNullOrEmpty(link)) return false;
                customDrives.Add(new CustomListViewData
                {
                    Drive = drive,
                    Site = site,
                    FriendlyName = friendlyName,
                    WebUrl = new Uri("https://" + link + id),
                    SiteId = siteId,
                    DriveType = DriveMapType.Shortcuts
                });
                if (lvc != null) drivesToUnMap.Add(new MappingDataGeneric { driveLabel = lvc.FriendlyName, driveLetter = lvc.Drive, primaryWebUrl = lvc.WebUrl });
                driveList.ItemsSource = customDrives;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        private bool AddOneDrive(CustomListViewData lvc = null)
        {
            string siteId = "[mysite]";
            var site = FENDAVIO.Language.Resource.Manage_MyOD;

            string drive, id, friendlyName;
            Uri webUrl;
            ODRootInfo odRoot;

            try
            {
                drive = CbDriveLetter.SelectedValue?.ToString();
                id = siteId;
                friendlyName = (TxtODFriendlyName.Text.Equals(FENDAVIO.Language.Resource.Manage_FriendlyName)) ? null : TxtODFriendlyName.Text;
                webUrl = new Uri($"{LANLALOR.CDM.Models.AzureEndpoints.OneDriveEndpoint}{id}");
                odRoot = Task.Run(() => OneDriveHandler.ODDiscovery(webUrl, LANLALOR.CDM.Models.CacheRetrieval.Default)).ConfigureAwait(false).GetAwaiter().GetResult();
                webUrl = new Uri(odRoot.webUrl);
                // NOTE! This only works because we're searching with the root domain not a site constraint!
                if (webUrl == new Uri($"{LANLALOR.CDM.Models.AzureEndpoints.OneDriveEndpoint}{id}"))
                {
                    driveUrlMessage(FENDAVIO.Language.Resource.Manage_NoODDetected);
                    return false;
                }
                webUrl = new Uri("https://" + webUrl.Host + "/[mysite]");

                customDrives.Add(new CustomListViewData
                {
                    Drive = drive,
                    Site = site,
                    FriendlyName = friendlyName,
                    WebUrl = webUrl,
                    SiteId = siteId,
                    DriveType = DriveMapType.OneDrive
                });
                if (lvc != null) drivesToUnMap.Add(new MappingDataGeneric { driveLabel = lvc.FriendlyName, driveLetter = lvc.Drive, primaryWebUrl = lvc.WebUrl });
                driveList.ItemsSource = customDrives;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        private bool AddRowConverged(CustomListViewData lvc = null)
        {
            var c = (ComboData)ConvergedDropDown.SelectedItem;
            string siteId = string.Empty;
            string site = string.Empty;

            if (c.Id.Equals("[teamsites]"))
            {
                siteId = "[teamsites]";
                site = FENDAVIO.Language.Resource.Manage_AllTeams;
            }
            else if (c.Id.Equals("[sharepointsites]"))
            {
                siteId = "[sharepointsites]";
                site = FENDAVIO.Language.Resource.Manage_AllSP;
            }
            else if (c.Id.Equals("[fullconverge]"))
            {
                siteId = "[fullconverge]";
                site = FENDAVIO.Language.Resource.Manage_AllSPTeams;
            }

            if (String.IsNullOrEmpty(siteId)) return false;

            string drive, id, friendlyName, link;
            Uri webUrl;
            try
            {
                drive = CbDriveLetter.SelectedValue?.ToString();
                id = siteId;
                friendlyName = (TxtFriendlyName.Text.Equals(FENDAVIO.Language.Resource.Manage_FriendlyName)) ? null : TxtFriendlyName.Text;
                link = null;
                try
                {
                    link = Task.Run(() => OneDriveHandler.GetTenant()).ConfigureAwait(false).GetAwaiter().GetResult();
                    link = link.Split('.')[0] + "." + LANLALOR.CDM.Models.AzureEndpoints.SharePointDefaultEndpoint.Host + "/";
                }
                catch (Exception ex) { }
                if (String.IsNullOrEmpty(link)) return false;
                webUrl = new Uri("https://" + link + id);
                customDrives.Add(new CustomListViewData
                {
                    Drive = drive,
                    Site = site,
                    FriendlyName = friendlyName,
                    WebUrl = webUrl,
                    SiteId = id,
                    DriveType = DriveMapType.Converged
                });
                if (lvc != null) drivesToUnMap.Add(new MappingDataGeneric { driveLabel = lvc.FriendlyName, driveLetter = lvc.Drive, primaryWebUrl = lvc.WebUrl });
                driveList.ItemsSource = customDrives;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;

        }

        private bool AddRowSelection(CustomListViewData lvc = null)
        {
            ComboData selectedSite = (ComboData)CbSiteDropDown.SelectedItem;
            ComboData selectedLib = (ComboData)CbLibraryDropDown.SelectedItem;
            if (selectedSite == null || selectedLib == null)
            {
                System.Windows.Forms.MessageBox.Show(FENDAVIO.Language.Resource.Manage_InvalidSelection, FENDAVIO.Language.Resource.Manage_InvalidSelectionTitle, System.Windows.Forms.MessageBoxButtons.OK);
                return false;
            }

            string drive, site, library, friendlyName;
            Uri webUrl;
            try
            {
                drive = CbDriveLetter.SelectedValue?.ToString();
                site = selectedSite.Value;
                library = selectedLib?.Value;
                friendlyName = (TxtFriendlyName.Text.Equals(FENDAVIO.Language.Resource.Manage_FriendlyName)) ? null : TxtFriendlyName.Text;
                string libraryid = String.Empty;
                string siteId = selectedSite.Id;

                SPSite spSite = Enumerable.FirstOrDefault(AllMappableSites, s => s.id.Equals(siteId));

                if (spSite != null)
                {
                    webUrl = new Uri(spSite.webUrl);
                    if (CbLibraryDropDown.IsEnabled)
                    {
                        libraryid = CbLibraryDropDown.SelectedValue?.ToString();
                        webUrl = new Uri(spSite.doclibs.Where(l => l.id.Equals(libraryid)).FirstOrDefault().webUrl);
                    }
                    customDrives.Add(new CustomListViewData
                    {
                        Drive = drive,
                        Site = site,
                        Library = library,
                        FriendlyName = friendlyName,
                        WebUrl = webUrl,
                        SiteId = siteId,
                        LibraryId = libraryid,
                        DriveType = DriveMapType.Selection
                    });
                    if (lvc != null) drivesToUnMap.Add(new MappingDataGeneric { driveLabel = lvc.FriendlyName, driveLetter = lvc.Drive, primaryWebUrl = lvc.WebUrl });
                    driveList.ItemsSource = customDrives;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
#endregion

        private void autocomplete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            autocomplete.Visibility = Visibility.Collapsed;

        }

        private void CbDriveLetter_DropDownClosed(object sender, EventArgs e)
        {
            ShowHideAdd();
        }

        private void BttnApply_Click(object sender, RoutedEventArgs e)
        {
            //Write to file, if successful, map drives or error
            ChangeDrives();

            // Unmap Dupes
            foreach (var i in drivesToUnMap)
            {
                MappingHandler.UnMapDrives(i);
            }
            FENDAVIO.Helper.FolderRedirection.Restore();
            App.Start(null, true);
            Close();
        }

        private void NetworkDriveList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (NetworkDriveList != null && NetworkDriveList.SelectedItems.Count >= 1)
            {
                ListViewData listViewData = (ListViewData)NetworkDriveList.SelectedItem;
                if (listViewData != null)
                {
                    string drivePath = listViewData.Drive + ":\\";
                    if (System.IO.Directory.Exists(drivePath))
                    {
                        System.Diagnostics.Process.Start("explorer", drivePath);
                    }
                }
            }
        }

        private void CbSiteDropDown_DropDownClosed(object sender, EventArgs e)
        {
            string selected = CbSiteDropDown.SelectedValue?.ToString();
            GetLibrariesOrChannel(selected);
        }
        private void CbSiteDropDown_SelectionChanged(object sender, EventArgs e)
        {
            string selected = CbSiteDropDown.SelectedValue?.ToString();
            if (String.IsNullOrEmpty(selected) || selected == "1")
            {
                lastSiteDropdown = CbSiteDropDown.SelectedValue?.ToString();
                var CDList = new List<ComboData>();
                CDList.Add(new ComboData() { Id = "NA", Value = FENDAVIO.Language.Resource.Manage_doblibselectsite ?? ""});
                CbLibraryDropDown.ItemsSource = CDList;
                CbLibraryDropDown.DisplayMemberPath = "Value";
                CbLibraryDropDown.SelectedValuePath = "Id";
                CbLibraryDropDown.SelectedIndex = 0;
            }

            else if (selected != lastSiteDropdown)
            {
                //default anything during loading
                lastSiteDropdown = selected;
                var CDList = new List<ComboData>();
                CDList.Add(new ComboData() { Id = "NA", Value = FENDAVIO.Language.Resource.Manage_retrievingdoclibs ?? ""});
                CbLibraryDropDown.ItemsSource = CDList;
                CbLibraryDropDown.DisplayMemberPath = "Value";
                CbLibraryDropDown.SelectedValuePath = "Id";
                CbLibraryDropDown.SelectedIndex = 0;
            }
        }


        private void ConvergedDropDown_SelectionChanged(object sender, EventArgs e)
        {
            ShowHideAdd();
        }

        private void GetLibrariesOrChannel(string selected)
        {
            SPSite site = null;
            if (AllMappableSites != null && AllMappableSites.Count > 0)
                site = Enumerable.FirstOrDefault(AllMappableSites, s => s.id.Equals(selected));
            if (site == null)
            {
                CbLibraryDropDown.IsEnabled = false;
            }
            else
            {
                bool lastStep = false;
                if (site.TypeOrigin == DriveType.MSTeamConverge)
                {
                    SelectLChannel.Visibility = Visibility.Visible;
                    SelectLLibrary.Visibility = Visibility.Hidden;
                    lastStep = getTeamChannels(site);
                }
                    else
                    {
                    SelectLChannel.Visibility = Visibility.Hidden;
                    SelectLLibrary.Visibility = Visibility.Visible;
                    lastStep = getSPLibraries(site);
                }

                if (!lastStep)
                CbLibraryDropDown.IsEnabled = false;
                else
                {
                    CbLibraryDropDown.IsEnabled = true;
                    CbLibraryDropDown.Focus();
                    CbLibraryDropDown.SelectedIndex = 0;
                }
                ShowHideAdd();
            }
        }

        private void CBTypeOfDrive_DropDownClosed(object sender, EventArgs e)
        {
            if (CBTypeOfDrive.SelectedIndex > 0)
                // Show Button Add
                BttnAddDrive.IsEnabled = true;
            else
                // Hide Button Add
                BttnAddDrive.IsEnabled = false;

        }
        private void DriveList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var lvc = (CustomListViewData)driveList.SelectedItem;
            if (lvc != null)
            {
                editMode = true;
                defaultInputs();
                DefaultHideShow(ItemDisplay.Hide);
                if (lvc.DriveType == DriveMapType.OneDrive ||
                    lvc.DriveType == DriveMapType.Shortcuts) {
                    TxtODFriendlyName.Text = lvc.FriendlyName;
                    TxtODFriendlyName.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    TxtFriendlyName.Text = lvc.FriendlyName;
                    TxtFriendlyName.Foreground = new SolidColorBrush(Colors.Black);
                }
                CbDriveLetter.Items.Add(lvc.Drive[0]);
                CbDriveLetter.SelectedIndex = CbDriveLetter.Items.IndexOf(lvc.Drive[0]);
                if (lvc.DriveType == DriveMapType.Converged)
                {
                    ConvergeHideShow(ItemDisplay.Show);
                    if (lvc.WebUrl.ToString().ToLowerInvariant().Contains("[teamsites]"))
                    {
                        populateConvergeTypes("[teamsites]");
                        var driveC = Enumerable.FirstOrDefault(ConvergedDropDown.Items.OfType<ComboData>(), x => x.Id.Equals("[teamsites]"));
                        ConvergedDropDown.SelectedIndex = ConvergedDropDown.Items.IndexOf(driveC);
                    }
                    else if (lvc.WebUrl.ToString().ToLowerInvariant().Contains("[sharepointsites]"))
                    {
                        populateConvergeTypes("[sharepointsites]");
                        var driveC = Enumerable.FirstOrDefault(ConvergedDropDown.Items.OfType<ComboData>(), x => x.Id.Equals("[sharepointsites]"));
                        ConvergedDropDown.SelectedIndex = ConvergedDropDown.Items.IndexOf(driveC);
                    }
                    else if (lvc.WebUrl.ToString().ToLowerInvariant().Contains("[fullconverge]"))
                    {
                        populateConvergeTypes("[fullconverge]");
                        var driveC = Enumerable.FirstOrDefault(ConvergedDropDown.Items.OfType<ComboData>(), x => x.Id.Equals("[fullconverge]"));
                        ConvergedDropDown.SelectedIndex = ConvergedDropDown.Items.IndexOf(driveC);
                    }
                } else if (lvc.DriveType == DriveMapType.OneDrive)
                {
                    OneDriveHideShow(ItemDisplay.Show);
                }
                else if (lvc.DriveType == DriveMapType.Shortcuts)
                {
                    ShortcutsHideShow(ItemDisplay.Show);
                }
                else
                {
                    ManualHideShow(ItemDisplay.Show);
                    TxtSite.Text = lvc.WebUrl.ToString();
                    TxtSite.Foreground = new SolidColorBrush(Colors.Black);
                }
                BttnSave.Visibility = Visibility.Visible;
                BttnRemove.Visibility = Visibility.Visible;
                BttnAdd.Visibility = Visibility.Hidden;
                BttnUnmapOrphane.Visibility = Visibility.Hidden;
            }
        }

        private void NetworkDriveAll_Click(object sender, RoutedEventArgs e)
        {
            MappedDrives(ShowMappedDriveType.All);
        }

        private void NetworkDriveBlocked_Click(object sender, RoutedEventArgs e)
        {
            MappedDrives(ShowMappedDriveType.OnlyWithBlocked);
        }

        private void NetworkDriveAllowed_Click(object sender, RoutedEventArgs e)
        {
            MappedDrives(ShowMappedDriveType.OnlyWithAccess);
        }

        private void NetworkDriveOrphaned_Click(object sender, RoutedEventArgs e)
        {
            MappedDrives(ShowMappedDriveType.Orphaned);
        }

        private void PreviewTextInput_CbSiteDropDown(object sender, TextCompositionEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            List<ComboData> CDList = ListData.GroupBy(s => s.Value).Select(g => g.First()).OrderBy(s => s.Value).ToList();
            CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_SelectSite ?? "" });

            comboBox.IsDropDownOpen = true;
            if (!string.IsNullOrEmpty(comboBox.Text))
            {
                string fullText = comboBox.Text.Insert(GetChildOfType<TextBox>(comboBox).CaretIndex, e.Text);
                comboBox.ItemsSource = CDList.Where(s => s.Value.IndexOf
                        (fullText, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
            }
            else if (!string.IsNullOrEmpty(e.Text))
            {
                comboBox.ItemsSource = CDList.Where(s => s.Value.IndexOf
                        (e.Text, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
            }
            else
            {
                comboBox.ItemsSource = CDList;
            }
        }

        private void MouseDown_CbSiteDropDown(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            List<ComboData> CDList = ListData.GroupBy(s => s.Value).Select(g => g.First()).OrderBy(s => s.Value).ToList();
            CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_SelectSite ?? "" });

            comboBox.IsDropDownOpen = true;
            comboBox.ItemsSource = CDList;
        }

        private void Pasting_CbSiteDropDown(object sender, DataObjectPastingEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            List<ComboData> CDList = ListData.GroupBy(s => s.Value).Select(g => g.First()).OrderBy(s => s.Value).ToList();
            CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_SelectSite ?? "" });

            comboBox.IsDropDownOpen = true;
            string pastedText = (string)e.DataObject.GetData(typeof(string));
            string fullText = comboBox.Text.Insert(GetChildOfType<TextBox>(comboBox).CaretIndex, pastedText);

            if (!string.IsNullOrEmpty(fullText))
            {
                comboBox.ItemsSource = CDList.Where(s => s.Value.IndexOf
                        (fullText, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
            }
            else
            {
                comboBox.ItemsSource = CDList;
            }
        }


        private void PreviewKeyUp_CbSiteDropDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                ComboBox cmb = (ComboBox)sender;
                List<ComboData> CDList = ListData.GroupBy(s => s.Value).Select(g => g.First()).OrderBy(s => s.Value).ToList();
                CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_SelectSite ?? "" });

                cmb.IsDropDownOpen = true;
                if (!string.IsNullOrEmpty(cmb.Text))
                {
                    cmb.ItemsSource = CDList.Where(s => s.Value.IndexOf
                        (cmb.Text, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
                }
                else
                {
                    cmb.ItemsSource = CDList;
                }
            }
            else if (e.Key == Key.Return)
            {
                ComboBox cmb = (ComboBox)sender;
                List<ComboData> CDList = ListData.GroupBy(s => s.Value).Select(g => g.First()).OrderBy(s => s.Value).ToList();
                CDList.Insert(0, new ComboData { Id = "1", Value = FENDAVIO.Language.Resource.Manage_SelectSite ?? "" });

                if (!string.IsNullOrEmpty(cmb.Text))
                {
                    var item = CDList.Where(s => s.Value.IndexOf(cmb.Text, StringComparison.InvariantCultureIgnoreCase) != -1).FirstOrDefault();
                    if (item != null)
                    {
                        cmb.ItemsSource = new List<ComboData>()
                        {
                            new ComboData{Id=item.Id,url=item.url,Value=item.Value}
                        };
                        cmb.SelectedIndex = 0;
                    }
                }
                else
                {
                    cmb.SelectedIndex = 1;
                }
                cmb.IsDropDownOpen = false;
                GetLibrariesOrChannel(cmb.SelectedValue?.ToString());
            }
        }

        public static T GetChildOfType<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        private void NetworkDriveList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var lvc = (ListViewData)NetworkDriveList.SelectedItem;
            if (lvc != null)
            {
                if (lvc.Type == DriveType.GenericConverge || lvc.Type == DriveType.GenericNetwork)
                {
                    defaultInputs();
                    DefaultHideShow(ItemDisplay.Hide);
                    BttnAdd.Visibility = Visibility.Hidden;
                    BttnSave.Visibility = Visibility.Hidden;
                    BttnRemove.Visibility = Visibility.Hidden;
                    BttnUnmapOrphane.Visibility = Visibility.Visible;
                }
            }
        }

        private void BttnUnmapOrphane_Click(object sender, RoutedEventArgs e)
        {
            var lvc = (ListViewData)NetworkDriveList.SelectedItem;
            if (lvc != null)
            {
                bool isConverged = lvc.Type == DriveType.GenericConverge;
                var networkDrive = new TelmeMex.Network.NetworkDrive() { LocalDrive = lvc.Drive, DriveLabel = null };
                networkDrive.UnMapDrive(isConverged, false, false, false);
            }
            MappedDrives(ShowMappedDriveType.Orphaned);
            defaultInputs();
            DefaultHideShow(ItemDisplay.Show);
            BttnRemove.Visibility = Visibility.Hidden;
            BttnSave.Visibility = Visibility.Hidden;

            ApplyBtnShow();
        }

        private void BttnBackToDefault_Click(object sender, RoutedEventArgs e)
        {
            BttnSave.Visibility = Visibility.Hidden;
            BttnRemove.Visibility = Visibility.Hidden;
            BttnAdd.Visibility = Visibility.Hidden;

            defaultInputs();
            DefaultHideShow(ItemDisplay.Show);
        }

        private void BttnAddDrive_Click(object sender, RoutedEventArgs e)
        {
            var typeOfSelection = (ComboData)CBTypeOfDrive.SelectedItem;

            ShortcutsHideShow(ItemDisplay.Hide);
            SelectHideShow(ItemDisplay.Hide);
            ConvergeHideShow(ItemDisplay.Hide);
            ManualHideShow(ItemDisplay.Hide);
            DefaultHideShow(ItemDisplay.Hide);
            OneDriveHideShow(ItemDisplay.Hide);

            log.Entry(39725);

            switch (typeOfSelection.Id)
            {
                case "1"://OneDrive
                    OneDriveHideShow(ItemDisplay.Show);
                    break;
                case "2"://My Shortcuts
                    ShortcutsHideShow(ItemDisplay.Show);
                    break;
                case "3"://Specific Team or Site by URL
                    ManualHideShow(ItemDisplay.Show);
                    break;
                case "4"://Converged Groups
                    ConvergeHideShow(ItemDisplay.Show);
                    break;
                case "5"://SharePoint Team Site and Libraries
                    SelectHideShow(ItemDisplay.Show);
                    log.Entry(39726);
                    RunSPRefresh(LANLALOR.CDM.Models.CacheRetrieval.Default);
                    break;
            }
            editMode = false;
        }

        private void TxtSite_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowHideAdd();
        }

        private void BttnAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_driveMapType == DriveMapType.Mannual)
            {
                driveUrlMessage(FENDAVIO.Language.Resource.Manage_Evaluating);
            }
        }

        private void CBTypeOfDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
