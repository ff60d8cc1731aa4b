/*
 * Connects the add-in to Word as a COM add-in. OnConnection wraps the Word application, subscribes
 * to document change, close and save events, prepares the per-user folders and template, checks
 * the license, and creates the RibbonController that the ribbon button callbacks forward to. Each
 * document gets its own service scope from DocumentScopeManager. The active document's services
 * are loaded once per scope at startup and on each document change, and written back into the
 * document before Word saves it. Disconnection and shutdown both run one flag-guarded cleanup that
 * disposes the controller and all scopes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Core;
using NetOffice.Tools;
using NetOffice.Tools.Native;
using NetOffice.WordApi;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using GarriNia.Port;
using License = GarriNia.Port.License;
using GarriNia.Properties;
using GarriNia.UI;

namespace GarriNia
{
    /// <summary>
    /// Proxyklasse zur managed und unmanaged Ansteuerung des W-Pferd Word Add-Ins und des Ribbons.
    /// </summary>
    [ProgId("GarriNia.Connect")]
    [Guid("0DBAAB15-95A4-4F8F-B4B4-BEB53B38236A"), ComVisible(true)]
    public class GarriNiaConnect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// NetOffice wrapper around the Word application object passed to OnConnection. It is null
        /// before connection and after OnDisconnection, which is why several callbacks check it
        /// first.
        /// </summary>
        private NetOffice.WordApi.Application? _wordApp;
        /// <summary>
        /// Lets CleanupAddIn run only once, because both OnBeginShutdown and OnDisconnection call
        /// it.
        /// </summary>
        private bool _cleanupDone;
        /// <summary>
        /// Kept so the license button can invalidate the ribbon after a license change; cleared in
        /// cleanup.
        /// </summary>
        private IRibbonUI? _ribbonUI;
        private RibbonController? _ribbonController;
        /// <summary>
        /// Set when Office hands over the task pane factory. It is public and static so it can be
        /// reached without an instance of this class. After cleanup it stays null until
        /// CTPFactoryAvailable is called again.
        /// </summary>
        public static ICTPFactory? TaskPaneFactory { get; private set; }

        /// <summary>
        /// Folder path relative to the local application data folder. OnConnection replaces this
        /// default with Company\Product\Bitness, but only when both assembly attributes are
        /// non-blank.
        /// </summary>
        public static string InstallFolderName { get; private set; } = "W-Pferd";

        public static string TemplateFileName { get; } = "basetemplate.dotx";

        /// <summary>
        /// Stays empty until EnsureTemplateExists sets it to the per-user copy of the template
        /// during OnConnection.
        /// </summary>
        public static string TemplateFilePath { get; private set; } = string.Empty;

        /// <summary>
        /// Set once the language metadata is overridden; a reload in the same Word process skips it.
        /// </summary>
        private static bool _languageMetadataOverridden;

        #region IDTExtensibility2 (Connect to Word)

        public void CTPFactoryAvailable(ICTPFactory CTPFactoryInst)
        {
            TaskPaneFactory = CTPFactoryInst;
        }

        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            // WPF windows and the dispatcher used in OnDocumentBeforeClose need a
            // System.Windows.Application, so one is created when none exists in the Word process
            // yet.
            if (System.Windows.Application.Current == null)
            {
                // Stelle sicher, dass ein Application-Objekt aktiv ist, bevor das Add-In startet.
                System.Windows.Application temporaryApp = new();
                // With OnExplicitShutdown, closing the last WPF window does not shut the
                // application down, so later dialogs still have an application to run under.
                temporaryApp.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }

            // Wraps the raw COM application object, with no parent object.
            _wordApp = new NetOffice.WordApi.Application(null, Application);
            // All three subscriptions are removed again in OnDisconnection before the wrapper is
            // disposed.
            _wordApp.DocumentChangeEvent += OnDocumentChanged;
            _wordApp.DocumentBeforeCloseEvent += OnDocumentBeforeClose;
            _wordApp.DocumentBeforeSaveEvent += OnDocumentBeforeSave;

            // Initialize Installation Folder Name with Assembly Attributes
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            string? companyName = thisAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            string? productName = thisAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

            // If either attribute is blank, the default folder name stays. Adding the bitness
            // gives x86 and x64 Word separate folders: in a 64-bit process the path ends in "x64".
            if (!string.IsNullOrWhiteSpace(companyName) && !string.IsNullOrWhiteSpace(productName))
            {
                var bitness = Environment.Is64BitProcess ? "x64" : "x86";
                InstallFolderName = Path.Combine(companyName, productName, bitness);
            }

            // Must run after InstallFolderName is final, because every folder and TemplateFilePath
            // are derived from it. A missing shipped template throws here and aborts OnConnection.
            CheckAndCreateFolder();

            // Runs before the controller is created; the ribbon callbacks below read
            // License.IsLicensed.
            License.CheckLicense();

            // OverrideMetadata may be called only once per type in a process, so a second
            // OnConnection after the add-in is reloaded skips it.
            if (!_languageMetadataOverridden)
            {
                // WPF elements default to the en-US language for binding conversions. This makes
                // German the default, so numbers and dates format with German conventions, such as
                // a decimal comma.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(
                        System.Windows.Markup.XmlLanguage.GetLanguage("de-DE")));
                _languageMetadataOverridden = true;
            }

            // Created last, after _wordApp is set, so the controller receives the wrapped
            // application.
            InitializeRibbonController();
        }

        public void OnDocumentBeforeClose(Document doc, ref bool cancel)
        {
            // Deferred to application idle. During BeforeClose the document is still open and the
            // close can still be cancelled, so pruning waits until Word is idle again.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                DocumentScopeManager.PruneClosedScopes(_wordApp);
            }, DispatcherPriority.ApplicationIdle);
        }

        public void OnDocumentBeforeSave(Document doc, ref bool saveAsUI, ref bool cancel)
        {
            // Each data service writes its state into the document before Word persists it. Any
            // exception is swallowed, so the save itself goes on, but the services after the
            // failing one are not saved.
            try
            {
                // The same per-document scope whose services EnsureServiceDataLoaded filled.
                var provider = DocumentScopeManager.GetProvider(doc);
                InvoiceDataService invoiceDataService = provider.GetRequiredService<InvoiceDataService>();
                LineItemsDataService lineItemsDataService = provider.GetRequiredService<LineItemsDataService>();
                AdditionalChargesDataService additionalChargesDataService = provider.GetRequiredService<AdditionalChargesDataService>();
                AdvancedPaymentDataService advancedPaymentDataService = provider.GetRequiredService<AdvancedPaymentDataService>();
                MiscDataService miscDataService = provider.GetRequiredService<MiscDataService>();

                invoiceDataService.SaveInvoiceData(doc);
                lineItemsDataService.SaveLineItemsData(doc);
                additionalChargesDataService.SaveAdditionalChargesData(doc);
                advancedPaymentDataService.SaveAdvancedPaymentData(doc);
                miscDataService.SaveMiscData(doc);
            }
            catch (Exception)
            {
                /* Exception beim speichern */
            }
        }

        /// <summary>
        /// Loads data for a document that is already active when Word finishes starting.
        /// </summary>
        public void OnStartupComplete(ref Array custom)
        {
            EnsureActiveDocumentLoaded();
        }

        public void OnDocumentChanged()
        {
            if (_wordApp == null)
            {
                return;
            }

            // Drops the scopes of documents that are no longer open first, then loads data for the
            // now-active document.
            DocumentScopeManager.PruneClosedScopes(_wordApp);
            EnsureActiveDocumentLoaded();
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            // Runs while _wordApp is still set, before the wrapper is released below.
            CleanupAddIn();

            if (_wordApp != null)
            {
                // Unsubscribing can fail once Word is going away. The error is ignored so the
                // wrapper still gets disposed.
                try
                {
                    _wordApp.DocumentChangeEvent -= OnDocumentChanged;
                    _wordApp.DocumentBeforeCloseEvent -= OnDocumentBeforeClose;
                    _wordApp.DocumentBeforeSaveEvent -= OnDocumentBeforeSave;
                }
                catch (Exception)
                {
                    /* ignore */
                }

                _wordApp.Dispose();
                _wordApp = null;
            }
        }

        public void OnAddInsUpdate(ref Array custom)
        {
            /* ignore */
        }

        public void OnBeginShutdown(ref Array custom)
        {
            CleanupAddIn();
        }
        #endregion

        /// <summary>
        /// Creates the install folder under local application data, with Templates, UserData and
        /// temp subfolders. Directory.CreateDirectory also creates missing parents, and already
        /// existing folders are left as they are.
        /// </summary>
        private void CheckAndCreateFolder()
        {
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                InstallFolderName);

            if (!Directory.Exists(appDataFolder))
            {
                Directory.CreateDirectory(appDataFolder);
            }

            string templateFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                InstallFolderName, "Templates");
            if (!Directory.Exists(templateFolder))
            {
                Directory.CreateDirectory(templateFolder);
            }

            // Needs the Templates folder above to exist. It also sets TemplateFilePath and throws
            // if the shipped template is missing.
            EnsureTemplateExists(templateFolder);

            string userDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                InstallFolderName, "UserData");
            if (!Directory.Exists(userDataFolder))
            {
                Directory.CreateDirectory(userDataFolder);
            }


            string tempFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                InstallFolderName, "temp");
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
        }

        /// <summary>
        /// Copies the template from the "template" folder next to the add-in assembly into the
        /// per-user Templates folder, once. An existing user copy is never overwritten, so a
        /// changed copy is kept.
        /// </summary>
        private static void EnsureTemplateExists(string templateFolder)
        {
            string? addInFolder = Path.GetDirectoryName(typeof(GarriNiaConnect).Assembly.Location);
            if (string.IsNullOrWhiteSpace(addInFolder))
            {
                throw new DirectoryNotFoundException("Das Installationsverzeichnis von W-Pferd konnte nicht ermittelt werden.");
            }

            string sourceTemplatePath = Path.Combine(addInFolder, "template", TemplateFileName);
            string targetTemplatePath = Path.Combine(templateFolder, TemplateFileName);
            // Set before the existence check, so TemplateFilePath points at the target even when
            // the method then throws.
            TemplateFilePath = targetTemplatePath;

            if (!File.Exists(sourceTemplatePath))
            {
                throw new FileNotFoundException($"Die mitgelieferte Word-Vorlage wurde nicht gefunden: {sourceTemplatePath}", sourceTemplatePath);
            }

            // With overwrite false, File.Copy throws an IOException if another process creates the
            // file between this check and the copy.
            if (!File.Exists(targetTemplatePath))
            {
                File.Copy(sourceTemplatePath, targetTemplatePath, overwrite: false);
            }
        }

        /// <summary>
        /// Stellt sicher, dass die Daten des aktiven Dokuments geladen sind.
        /// Wird beim Dokumentwechsel und beim Word-Start aufgerufen.
        /// </summary>
        private void EnsureActiveDocumentLoaded()
        {
            if (_wordApp == null)
            {
                return;
            }

            // Declared outside the try so the finally block can release both proxies whether
            // loading succeeds, returns early or throws.
            Documents? docs = null;
            Document? wd = null;

            try
            {
                docs = _wordApp.Documents;
                // Word's ActiveDocument raises an error when no document is open; the count check
                // handles that case without an exception.
                if (docs.Count == 0)
                {
                    return;
                }

                wd = _wordApp.ActiveDocument;
                EnsureServiceDataLoaded(wd);
            }
            catch (Exception)
            {
                /* kein aktives Dokument oder COM-Fehler */
            }
            finally
            {
                wd?.Dispose();
                docs?.Dispose();
            }
        }

        /// <summary>
        /// Lädt die W-Pferd-Daten für ein bekanntes Dokument einmalig. Eine bereits einem
        /// W-Pferd-Dokument zugeordnete Instanz wird nicht erneut gelesen.
        /// </summary>
        private void EnsureServiceDataLoaded(Document wd)
        {
            ArgumentNullException.ThrowIfNull(wd);
            // The returned ID is discarded; the call is made before the provider lookup.
            DocumentScopeManager.GetDocumentId(wd);

            IServiceProvider provider = DocumentScopeManager.GetProvider(wd);
            DocumentSessionState sessionState = provider.GetRequiredService<DocumentSessionState>();
            // This flag belongs to the document's scope. Once it is set, every later activation of
            // the same document skips loading entirely.
            if (sessionState.ServiceDataLoaded)
            {
                return;
            }

            CompanyDataService companyDataService = provider.GetRequiredService<CompanyDataService>();
            InvoiceDataService invoiceDataService = provider.GetRequiredService<InvoiceDataService>();
            LineItemsDataService lineItemsDataService = provider.GetRequiredService<LineItemsDataService>();
            AdditionalChargesDataService additionalChargesDataService = provider.GetRequiredService<AdditionalChargesDataService>();
            AdvancedPaymentDataService advancedPaymentDataService = provider.GetRequiredService<AdvancedPaymentDataService>();
            MiscDataService miscDataService = provider.GetRequiredService<MiscDataService>();

            // Each service is loaded only if it reports it is not loaded yet. Company data is the
            // only one loaded without the document.
            if (!additionalChargesDataService.IsLoaded)
            {
                additionalChargesDataService.LoadAdditionalChargesData(wd);
            }
            if (!advancedPaymentDataService.IsLoaded)
            {
                advancedPaymentDataService.LoadAdvancedPaymentData(wd);
            }
            if (!invoiceDataService.IsLoaded)
            {
                invoiceDataService.LoadInvoiceData(wd);
            }
            if (!lineItemsDataService.IsLoaded)
            {
                lineItemsDataService.LoadLineItemsData(wd);
            }
            if (!miscDataService.IsLoaded)
            {
                miscDataService.LoadMiscData(wd);
            }
            if (!companyDataService.IsLoaded)
            {
                companyDataService.LoadCompanyData();
            }

            // Set only after every load has returned. If one load throws, the caller swallows the
            // error and the flag stays false, so the next activation tries again and skips the
            // services that already report IsLoaded.
            sessionState.ServiceDataLoaded = true;
        }

        private void CleanupAddIn()
        {
            // The second caller, whether OnBeginShutdown or OnDisconnection, does nothing.
            if (_cleanupDone)
            {
                return;
            }

            _cleanupDone = true;

            // Each disposal has its own try, so one failure doesn't stop the next. The order is
            // controller, then every document scope, then the add-in scope.
            try
            {
                _ribbonController?.Dispose();
            }
            catch (Exception)
            {
                /* ignore */
            }
            finally
            {
                _ribbonController = null;
            }

            try
            {
                DocumentScopeManager.DisposeAll();
            }
            catch (Exception)
            {
                /* ignore */
            }

            try
            {
                AddInScope.Dispose();
            }
            catch (Exception)
            {
                /* ignore */
            }

            _ribbonUI = null;
            TaskPaneFactory = null;
        }

        #region Ribbon

        private void InitializeRibbonController()
        {
            _ribbonController = new RibbonController(_wordApp);
        }

        /// <summary>
        /// Gibt die Ribbon Struktur (XML) zurück.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            try
            {
                // Must match the embedded resource name exactly.
                return GetUIStructure("GarriNia.RibbonGarriNia.xml");
            }
            catch (Exception ex)
            {
                // The user is told about the error, and the empty string means no custom ribbon is
                // loaded.
                System.Windows.MessageBox.Show($"Fehler beim Laden des Ribbons:\n\n{ex.Message}", "Add-In Fehler");
                return "";
            }
        }

        /// <summary>
        /// Wird ausgelöst, wenn das Ribbon geladen wird.
        /// </summary>
        public void OnRibbonLoad(IRibbonUI ribbonUI)
        {
            _ribbonUI = ribbonUI;

            // The controller exists only if OnConnection got as far as InitializeRibbonController.
            // The handle is stored in either case for Invalidate.
            if (_ribbonController != null)
            {
                _ribbonController.SetRibbonUI(ribbonUI);
            }
        }

        public bool HideRibbonGroups(IRibbonControl control)
        {
            // Returns true when licensed and false otherwise, despite the name.
            if (License.IsLicensed)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public void OnNewDocument(IRibbonControl control)
        {
            _ribbonController?.HandleNewInvoiceClicked(control.Id);
        }

        public void OnCompanyDataClick(IRibbonControl control)
        {
            _ribbonController?.HandleOnCompanyDataClicked(control.Id);
        }

        public void OnLineDataInputClick(IRibbonControl control)
        {
            _ribbonController?.HandleLineDataInvoiceClicked(control.Id, true);
        }

        public void OnInvoiceDataInputClick(IRibbonControl control)
        {
            _ribbonController?.HandleInputInvoiceDataClick(control.Id);
        }

        public void OnAdvancedPaymentClick(IRibbonControl control)
        {
            _ribbonController?.HandleOnAdvancedPaymentClicked(control.Id);
        }

        public void OnAdditionalChargesClick(IRibbonControl control)
        {
            _ribbonController?.HandleOnAdditionalChargesClicked(control.Id);
        }

        public void OnSonstigesClick(IRibbonControl control)
        {
            _ribbonController?.HandleOnSonstigesClicked(control.Id);
        }

        public void OnExportClick(IRibbonControl control)
        {
            // Both export buttons share one handler; only the isXRechnung flag differs, and it is
            // true for OnXExportClick.
            _ribbonController?.HandleOnExportClicked(control.Id, isXRechnung: false);
        }

        public void OnXExportClick(IRibbonControl control)
        {
            _ribbonController?.HandleOnExportClicked(control.Id, isXRechnung: true);
        }

        public void OnAboutClick(IRibbonControl control)
        {
            _ribbonController?.HandleOnAboutClick(control.Id);
        }

        public void OnLicenseButtonClick(IRibbonControl control)
        {
            _ribbonController?.HandleOnLicenseButtonClicked(control.Id);
            // Invalidate makes Office call the ribbon callbacks again, so enabled and visible
            // states reflect any license change the handler made.
            _ribbonUI?.Invalidate();
        }

        public void OnHelpButtonClick(IRibbonControl control)
        {
            _ribbonController?.HandleHelpClicked(control.Id);
        }

        private static string GetUIStructure(string exactResourceName)
        {
            // The outer using disposes the stream and the inner one the reader. A missing resource
            // gives a null stream, and the ArgumentException below becomes a message box in
            // GetCustomUI.
            using (Stream? resStream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(exactResourceName))
            {
                if (resStream != null)
                {
                    using StreamReader tr = new(resStream);
                    return tr.ReadToEnd();
                }
                throw new ArgumentException($"XML nicht gefunden: {exactResourceName}");
            }
        }

        /// <summary>
        /// Holt die Ribbon-Texte aus der lokalisierten Ressource anhand der Control-ID.
        /// Namenskonvention: "[ControlId]_Label", "[ControlId]_Screentip", "[ControlId]_Supertip".
        /// </summary>
        private string GetResourceText(string controlId, string suffix)
        {
            // For example, control ID "btnSave" with suffix "Label" looks up "btnSave_Label".
            string resourceKey = controlId + '_' + suffix;
            // A missing key returns the key itself in brackets, such as "[btnSave_Label]", so a
            // missing text shows up on the ribbon instead of an empty label.
            return RibbonTexts.ResourceManager.GetString(resourceKey) ?? $"[{resourceKey}]";
        }

        public string GetLabel(IRibbonControl control)
        {
            return GetResourceText(control.Id, "Label");
        }

        public string GetScreentip(IRibbonControl control)
        {
            return GetResourceText(control.Id, "Screentip");
        }

        public string GetSupertip(IRibbonControl control)
        {
            return GetResourceText(control.Id, "Supertip");
        }

        public Bitmap? OnLoadImage(IRibbonControl control)
        {
            // Images are looked up by the control's Tag, not by its Id.
            string tag = control.Tag;
            object? obj = ResourceImages.ResourceManager.GetObject(tag);
            if (obj == null)
            {
                return null;
            }

            if (obj is Bitmap ready)
            {
                return ready;
            }

            // Falls die Ressource als Bitmap vorliegt, die nicht direkt als `Bitmap` erkannt wird,
            // Konvertierung über den TypeConverter.
            if (obj.GetType().FullName == "System.Drawing.Bitmap")
            {
                // This branch can only be reached when the type name matches but the is-check
                // above failed, meaning the Bitmap type comes from a different loaded assembly.
                // Converting it to bytes rebuilds it as this process's Bitmap type.
                var bitmapConverter = TypeDescriptor.GetConverter(obj);
                if (bitmapConverter.CanConvertTo(typeof(byte[])))
                {
                    var bytes = (byte[]?)bitmapConverter.ConvertTo(obj, typeof(byte[]));
                    if (bytes != null)
                    {
                        using var ms = new MemoryStream(bytes);
                        return new Bitmap(ms);
                    }
                }
            }

            // System.Drawing.Icon -> als Bitmap via ToBitmap() darstellen
            if (obj is Icon icon)
            {
                return icon.ToBitmap();
            }

            // Any other resource type gives no image.
            return null;
        }

        public bool GetLicenseEnabled(IRibbonControl control)
        {
            // Same result as HideRibbonGroups: true only when licensed.
            if (License.IsLicensed)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool GetLicenseButtonVisible(IRibbonControl control)
        {
            // The opposite of GetLicenseEnabled: the license button is visible only while
            // unlicensed.
            return !License.IsLicensed;
        }

        /// <summary>
        /// Die Bearbeitungselemente sind nur aktiv, wenn ein W-Pferd-Dokument das aktive Dokument ist.
        /// </summary>
        public bool GetUIEnabled(IRibbonControl control)
        {
            if (_wordApp == null)
            {
                return false; // Ribbon ist geladen, aber _wordApp hängt noch nicht dran (Startup-Race)
            }

            Documents? docs = null;
            Document? wd = null;
            try
            {
                docs = _wordApp.Documents;
                if (docs.Count == 0)
                {
                    return false;
                }

                wd = _wordApp.ActiveDocument;
                // Decided by the marker document variable each time Office calls this callback.
                return GarriNiaDocumentHelper.IsGarriNiaDocument(wd);
            }
            catch
            {
                // Any COM or other error counts as disabled.
                return false;
            }
            finally
            {
                // Both proxies are released, so repeated ribbon refreshes leave none behind.
                wd?.Dispose();
                docs?.Dispose();
            }
        }
        #endregion
    }
}
