/*
 * Connects the Word ribbon buttons to the add-in's invoice features. Each public Handle method
 * reads the active window and document, gets per-document services from DocumentScopeManager, and
 * loads their data on first use. It then opens a task pane or a modal WPF window. Task panes are
 * cached per Word window handle and rebuilt when a cached COM pane throws on access. Line items
 * live in a Word table inside the content control titled InvoiceTableAnchor, and each row carries
 * locked Edit_ and Delete_ content controls. Entering one of those controls opens the editor or
 * schedules a deferred row deletion, and every table or data change ends by refilling the summary
 * block from the service data.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Forms;
using NetOffice.WordApi;
using Microsoft.Extensions.DependencyInjection;
using NetOffice.WordApi.Enums;
using GarriNia.UI.View;
using GarriNia.UI;
using GarriNia.UI.ViewModel;
using ContentControl = NetOffice.WordApi.ContentControl;
using Window = NetOffice.WordApi.Window;
using Application = NetOffice.WordApi.Application;
using Range = NetOffice.WordApi.Range;
using Microsoft.Office.Core;

namespace GarriNia
{
    /// <summary>
    /// Built once with the Word application object. Ribbon invalidation and tab activation go
    /// through a null-conditional call on _ribbon, so they do nothing until SetRibbonUI has been
    /// called.
    /// </summary>
    public class RibbonController : IDisposable
    {
        /// <summary>
        /// The Word application that every handler reads its active window and document from. Its
        /// document change and before-save events are hooked in the constructor and unhooked in
        /// Dispose.
        /// </summary>
        private readonly Application _wordApp;
        /// <summary>
        /// Stays null until SetRibbonUI supplies the ribbon callback object.
        /// </summary>
        private IRibbonUI? _ribbon;
        /// <summary>
        /// The one document whose ContentControlOnEnterEvent is currently hooked. OnDocumentChanged
        /// swaps it to the active document, and Dispose unhooks it.
        /// </summary>
        private Document? _activeDocWithEvents;

        /// <summary>
        /// Created on first use and then only hidden and shown again. Its Closing handler cancels
        /// every close unless the window's Tag reads ClosingByWord.
        /// </summary>
        private System.Windows.Window? _aboutWindow;
        /// <summary>
        /// Cached the same way as the about window. It is built once and hidden on close unless its
        /// Tag reads ClosingByWord.
        /// </summary>
        private System.Windows.Window? _licenseWindow;
        /// <summary>
        /// Invoice-data panes keyed by the Hwnd of the Word window they belong to, so each Word
        /// window gets its own pane. An entry can outlive its pane, so readers probe it inside a
        /// try and drop the entry when the probe throws.
        /// </summary>
        private readonly Dictionary<int, Microsoft.Office.Core.CustomTaskPane> _invoiceDataInputTaskPanes = new();
        /// <summary>
        /// Line-item panes, keyed and probed the same way as the invoice-data panes.
        /// </summary>
        private readonly Dictionary<int, Microsoft.Office.Core.CustomTaskPane> _lineDataInputTaskPanes = new();
        /// <summary>
        /// Help panes, keyed by window handle with the same liveness probe.
        /// </summary>
        private readonly Dictionary<int, Microsoft.Office.Core.CustomTaskPane> _helpTaskPanes = new();

        /// <summary>
        /// Hooks both application events before doing anything else, so document switches and saves
        /// are seen from then on.
        /// </summary>
        public RibbonController(Application wordApp)
        {
            _wordApp = wordApp;
            _wordApp.DocumentChangeEvent += OnDocumentChanged;
            _wordApp.DocumentBeforeSaveEvent += OnDocumentBeforeSave;
            // Calling the change handler directly gives a document that is already open at load
            // time its content-control enter subscription. Without it, that document would wait
            // for Word's first change event.
            OnDocumentChanged();
        }

        /// <summary>
        /// Stores the ribbon callback object that the handlers use for invalidation and tab
        /// activation.
        /// </summary>
        public void SetRibbonUI(IRibbonUI ribbon) => _ribbon = ribbon;

        /// <summary>
        /// Shows the invoice-data pane for the active window. A cached pane that is still alive is
        /// reused, and its control is re-initialised when the window now shows a different
        /// document. A stale or missing pane is rebuilt, wired and cached. controlId is not read.
        /// </summary>
        public void HandleInputInvoiceDataClick(string controlId)
        {
            // With no window or no document there is no Hwnd or document id to key the pane, so
            // the click is ignored.
            if (_wordApp == null || _wordApp.ActiveWindow == null || _wordApp.ActiveDocument == null) return;

            int winHwnd = _wordApp.ActiveWindow.Hwnd;
            // This id is compared with the pane control's DocumentID to spot a window that now
            // shows a different document.
            string currentDocId = DocumentScopeManager.GetDocumentId(_wordApp.ActiveDocument);

            Microsoft.Office.Core.CustomTaskPane? taskPane = null;

            if (_invoiceDataInputTaskPanes.TryGetValue(winHwnd, out taskPane))
            {
                try
                {
                    // Reading Visible acts as a liveness probe. A pane whose Word window has gone
                    // throws here, and the catch then forgets the entry so that a fresh pane is
                    // built below.
                    var isVisible = taskPane.Visible;
                    if (taskPane.ContentControl is GeneralDataInputTaskPaneControl wpfControl)
                    {
                        if (wpfControl.DocumentID != currentDocId)
                        {
                            // Re-initialising points the existing WPF control at the active
                            // document instead of the one it was built for.
                            wpfControl.InitializeWpf(currentDocId);
                        }
                    }
                }
                catch
                {
                    // The dead pane is removed from the cache and the variable cleared, which
                    // sends control into the creation branch below.
                    _invoiceDataInputTaskPanes.Remove(winHwnd);
                    taskPane = null;
                }
            }

            if (taskPane == null)
            {
                try
                {
                    // The factory receives the type name of the hosted control and the pane
                    // caption. Any failure here lands in the catch, which shows the message and
                    // caches nothing.
                    taskPane = GarriNiaConnect.TaskPaneFactory.CreateCTP(
                        "GarriNia.UI.GeneralDataInputTaskPane", "Rechnungsdaten");

                    // Every pane the controller creates is 500 wide and docked on the right.
                    taskPane.Width = 500;
                    taskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;

                    if (taskPane.ContentControl is GeneralDataInputTaskPaneControl wpfControl)
                    {
                        wpfControl.InitializeWpf(currentDocId);
                        // Each handler is removed before it is added, so the control keeps exactly
                        // one subscription to this controller even if the same instance is wired
                        // twice.
                        wpfControl.OnRequestSave -= InvoiceData_OnRequestSave;

                        wpfControl.OnRequestSave += InvoiceData_OnRequestSave;
                        wpfControl.OnRequestCloseTaskPane -= InvoiceData_OnRequestCloseTaskPane;

                        wpfControl.OnRequestCloseTaskPane += InvoiceData_OnRequestCloseTaskPane;
                    }

                    // Add cannot hit a duplicate key here. Either TryGetValue found nothing, or
                    // the stale entry was removed in the catch above.
                    _invoiceDataInputTaskPanes.Add(winHwnd, taskPane);
                }
                catch (Exception ex)
                {
                    // The error is shown in a WinForms message box and the method returns, leaving
                    // no entry in the cache.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "WPF-Data-Error");
                    return;
                }
            }

            // Reached with a live pane, either reused or just created.
            taskPane.Visible = true;
        }

        /// <summary>
        /// Creates a new document from the template and tags it as an add-in document. It then
        /// closes blank documents, switches to the add-in tab and fills every field from the
        /// service data.
        /// </summary>
        public void HandleNewInvoiceClicked(string controlId)
        {
            // Documents.Add makes the new document active, which Word reports through
            // DocumentChangeEvent. OnDocumentChanged then moves the enter subscription to this
            // document.
            var newDoc = _wordApp.Documents.Add(GarriNiaConnect.TemplateFilePath);
            // Marking happens before the cleanup loop, so the marker is already set on the only
            // document the loop is told to skip.
            MarkAsGarriNiaDocument(newDoc);

            // The loop counts down from Count to 1 because closing a document shifts the indexes
            // of those after it. A forward loop would skip the entry that moves into the closed
            // slot.
            for (int i = _wordApp.Documents.Count; i >= 1; i--)
            {
                var d = _wordApp.Documents[i];
                if (d == newDoc)
                    continue;

                var docPath = d.Path;
                // A document counts as blank when it has never been saved (empty Path) and holds
                // at most one character, the final paragraph mark. Such a document is closed
                // without a save prompt, and any other document is left open.
                if (string.IsNullOrEmpty(docPath) && d.Characters.Count <= 1)
                    d.Close(WdSaveOptions.wdDoNotSaveChanges);
            }
            // The tab id must match the ribbon XML, and the call does nothing while _ribbon is
            // null.
            _ribbon?.ActivateTab("GarriNiaWordTab");
            // Passing newDoc explicitly fills the document just created, whichever document
            // happens to be active.
            UpdateAllFields(newDoc);
        }

        /// <summary>
        /// Opens the line-item pane for the active window, using the same cache, liveness probe and
        /// rebuild logic as the invoice-data pane. With newItem true the control is then reset for
        /// a fresh item. OnContentControlOnEnter passes a position id as controlId, but this method
        /// does not read it.
        /// </summary>
        public void HandleLineDataInvoiceClicked(string controlId, bool newItem)
        {
            if (_wordApp == null || _wordApp.ActiveWindow == null || _wordApp.ActiveDocument == null) return;

            int winHwnd = _wordApp.ActiveWindow.Hwnd;
            string currentDocId = DocumentScopeManager.GetDocumentId(_wordApp.ActiveDocument);
            // The pane adds new items to the service's list, so the stored items are loaded first.
            var lineItemsDataSvc = DocumentScopeManager.GetProvider(_wordApp.ActiveDocument).GetRequiredService<LineItemsDataService>();
            if (!lineItemsDataSvc.IsLoaded)
                lineItemsDataSvc.LoadLineItemsData(_wordApp.ActiveDocument);

            Microsoft.Office.Core.CustomTaskPane? taskPane = null;

            if (_lineDataInputTaskPanes.TryGetValue(winHwnd, out taskPane))
            {
                try
                {
                    // Same liveness probe as for the invoice pane. A throw here drops the cached
                    // entry so a new pane is built.
                    var isVisible = taskPane.Visible;
                    if (taskPane.ContentControl is GarriNia.UI.InvoiceDataInputTaskPaneControl wpfControl)
                    {
                        if (wpfControl.DocumentID != currentDocId)
                        {
                            // A pane reused in a window that now shows another document is
                            // re-pointed at that document's id.
                            wpfControl.InitializeWpf(currentDocId);
                        }
                    }
                }
                catch
                {
                    _lineDataInputTaskPanes.Remove(winHwnd);
                    taskPane = null;
                }
            }

            if (taskPane == null)
            {
                try
                {
                    // The caption shown on the line-item pane is the second argument.
                    taskPane = GarriNiaConnect.TaskPaneFactory.CreateCTP("GarriNia.UI.InvoiceDataInputTaskPane", "Positionsdaten");

                    taskPane.Width = 500;
                    taskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;

                    if (taskPane.ContentControl is GarriNia.UI.InvoiceDataInputTaskPaneControl wpfControl)
                    {
                        // Unlike the invoice pane, no handlers are attached at creation. Wiring
                        // happens after the pane is shown, so it also covers reused panes.
                        wpfControl.InitializeWpf(currentDocId);
                    }

                    _lineDataInputTaskPanes.Add(winHwnd, taskPane);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "WPF-Data-Error");
                    return;
                }
            }

            // The pane is shown before the handlers are wired and before PrepareNewItem. The
            // control therefore exists and is visible when it is reset.
            taskPane.Visible = true;

            // This block runs on every call, whether the pane was reused or just built. Each of
            // the three events is removed and re-added, so it keeps exactly one subscription
            // however often the button is clicked.
            if (taskPane.ContentControl is GarriNia.UI.InvoiceDataInputTaskPaneControl hostControl)
            {
                hostControl.OnRequestWordUpdate -= this.HostControl_OnRequestWordTableUpdate;
                hostControl.OnRequestWordUpdate += this.HostControl_OnRequestWordTableUpdate;

                hostControl.OnRequestAddSubtotal -= this.HostControl_OnRequestAddSubtotal;
                hostControl.OnRequestAddSubtotal += this.HostControl_OnRequestAddSubtotal;

                hostControl.OnRequestCloseWindow -= LineItemData_OnRequestCloseTaskPane;
                hostControl.OnRequestCloseWindow += LineItemData_OnRequestCloseTaskPane;

                // Only a click that asks for a new item clears the form. The edit path passes
                // false and then loads an existing item through LoadItemForEdit.
                if (newItem) hostControl.PrepareNewItem();
            }
        }

        /// <summary>
        /// Shows the advanced-payment dialog modally over the active Word window. The window and
        /// view model come from the document's service provider. A local function handles
        /// SaveRequested by writing the data into the document and refreshing the summary. Any
        /// exception ends the method without a message, and the document wrapper is disposed on
        /// every path.
        /// </summary>
        public void HandleOnAdvancedPaymentClicked(string id)
        {
            Document? doc = null;
            try
            {
                // Reading ActiveWindow inside the try means a missing window throws into the catch
                // instead of out to the ribbon.
                var hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd);
                doc = _wordApp.ActiveDocument;
                var provider = DocumentScopeManager.GetProvider(doc);

                var advancedPaymentDataSvc = provider.GetRequiredService<AdvancedPaymentDataService>();
                // Data is read from the document only once per service instance. Later clicks
                // reuse what is already in memory.
                if (!advancedPaymentDataSvc.IsLoaded)
                    advancedPaymentDataSvc.LoadAdvancedPaymentData(doc);

                var advancedPaymentWindow = provider.GetRequiredService<WindowAdvancedPayment>();
                advancedPaymentWindow.ShowInTaskbar = false;
                // Setting the WPF owner to the Word window keeps the dialog above Word, and
                // ShowInTaskbar false keeps it off the taskbar.
                new System.Windows.Interop.WindowInteropHelper(advancedPaymentWindow).Owner = hWnd;

                // The save wiring needs the concrete view model type, so any other DataContext
                // aborts through the catch below.
                if (advancedPaymentWindow.DataContext is not WindowAdvancedPaymentViewModel viewModel)
                    throw new InvalidOperationException("WindowAdvancedPayment besitzt kein gültiges ViewModel.");

                // The local function captures doc and the service, so a save made while the dialog
                // is open writes to the document that was active when it opened.
                void OnSaveRequested()
                {
                    advancedPaymentDataSvc.SaveAdvancedPaymentData(doc);
                    UpdateSummaryTable(doc);
                }

                viewModel.SaveRequested += OnSaveRequested;
                try
                {
                    advancedPaymentWindow.ShowDialog();
                }
                finally
                {
                    // Detaching in finally keeps the handler to this one dialog session, even when
                    // the window instance from the provider is shown again later.
                    viewModel.SaveRequested -= OnSaveRequested;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Only the NetOffice wrapper taken from ActiveDocument is released. This runs
                // after the dialog has closed and any save callbacks have already run.
                doc?.Dispose();
            }
        }

        /// <summary>
        /// Same flow as the advanced-payment handler, but for additional charges. A save writes the
        /// charges into the document and refreshes the summary table, and any exception ends the
        /// method without a message.
        /// </summary>
        public void HandleOnAdditionalChargesClicked(string id)
        {
            Document? doc = null;
            try
            {
                var hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd);
                doc = _wordApp.ActiveDocument;
                var provider = DocumentScopeManager.GetProvider(doc);

                var additionalChargesSvc = provider.GetRequiredService<AdditionalChargesDataService>();
                if (!additionalChargesSvc.IsLoaded)
                    additionalChargesSvc.LoadAdditionalChargesData(doc);

                var additionalChargesWindow = provider.GetRequiredService<WindowAdditionalCharges>();
                additionalChargesWindow.ShowInTaskbar = false;
                // The Word window owns the dialog, so it stays modal to and above Word.
                new System.Windows.Interop.WindowInteropHelper(additionalChargesWindow).Owner = hWnd;

                if (additionalChargesWindow.DataContext is not WindowAdditionalChargesViewModel viewModel)
                    throw new InvalidOperationException("WindowAdditionalCharges besitzt kein gültiges ViewModel.");

                void OnSaveRequested()
                {
                    // The data is saved before the summary refresh, so the summary is built from
                    // the values just written.
                    additionalChargesSvc.SaveAdditionalChargesData(doc);
                    UpdateSummaryTable(doc);
                }

                viewModel.SaveRequested += OnSaveRequested;
                try
                {
                    additionalChargesWindow.ShowDialog();
                }
                finally
                {
                    viewModel.SaveRequested -= OnSaveRequested;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                doc?.Dispose();
            }
        }

        /// <summary>
        /// Same dialog flow as the other data windows, but for the miscellaneous data. After
        /// saving, it also refreshes the salutation, intro and ending texts along with the summary.
        /// </summary>
        public void HandleOnSonstigesClicked(string id)
        {
            Document? doc = null;
            try
            {
                var hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd);
                doc = _wordApp.ActiveDocument;
                var provider = DocumentScopeManager.GetProvider(doc);

                var miscDataSvc = provider.GetRequiredService<MiscDataService>();
                if (!miscDataSvc.IsLoaded)
                    miscDataSvc.LoadMiscData(doc);

                var miscDataWindow = provider.GetRequiredService<WindowMiscData>();
                miscDataWindow.ShowInTaskbar = false;
                new System.Windows.Interop.WindowInteropHelper(miscDataWindow).Owner = hWnd;

                if (miscDataWindow.DataContext is not WindowMiscDataViewModel viewModel)
                    throw new InvalidOperationException("WindowsMiscData besitzt kein gültiges ViewModel.");

                void OnSaveRequested()
                {
                    miscDataSvc.SaveMiscData(doc);
                    UpdateSummaryTable(doc);
                    // The three text blocks are refilled from the in-memory misc data, so edits
                    // made in the dialog appear in the document at once.
                    WordContentControlHelper.FillTextTemplates(doc, miscDataSvc.MiscData,
                        "SalutationText", "IntroText", "EndingText");
                }

                viewModel.SaveRequested += OnSaveRequested;
                try
                {
                    miscDataWindow.ShowDialog();
                }
                finally
                {
                    viewModel.SaveRequested -= OnSaveRequested;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                doc?.Dispose();
            }
        }

        /// <summary>
        /// Loads company data and the document's invoice data, then shows the company-data dialog.
        /// Only a true dialog result rewrites the company fields, the footer, the details block and
        /// the payment details. There is no try/catch here, so errors reach the ribbon caller.
        /// </summary>
        public void HandleOnCompanyDataClicked(string id)
        {
            var hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd);

            var doc = _wordApp.ActiveDocument;  
            var provider = DocumentScopeManager.GetProvider(doc);

            var companyDataSvc = provider.GetRequiredService<CompanyDataService>();
            var invoiceSvc = provider.GetRequiredService<InvoiceDataService>();

            // Company data is loaded without a document argument, while invoice data is read from
            // the document itself.
            if (!companyDataSvc.IsLoaded)
                companyDataSvc.LoadCompanyData();
            if (!invoiceSvc.IsLoaded)
                invoiceSvc.LoadInvoiceData(doc);


            var companyDataWindow = provider.GetRequiredService<WindowCompanyData>();
            companyDataWindow.ShowInTaskbar = false;
            new System.Windows.Interop.WindowInteropHelper(companyDataWindow).Owner = hWnd;

            // Cancelling or closing the dialog leaves the document untouched.
            if (companyDataWindow.ShowDialog() == true)
            {
                WordContentControlHelper.FillContentControls(doc, companyDataSvc.CompanyData);
                WordContentControlHelper.FillFooterControls(doc, companyDataSvc.CompanyData, "FooterTax", "FooterReg", "FooterPaymentdetails");
                // The details and payment blocks combine company and invoice data, which is why
                // both services were loaded above.
                WordContentControlHelper.FillDetails(doc, companyDataSvc.CompanyData, invoiceSvc.InvoiceData, "detailsBlock");
                WordContentControlHelper.FillPaymentDetails(doc, companyDataSvc.CompanyData, invoiceSvc.InvoiceData, "PaymentDetails");
            }
        }

        /// <summary>
        /// Shows the about window modally, creating it only on the first call. Later calls re-own
        /// the same instance to the current Word window and show it again.
        /// </summary>
        public void HandleOnAboutClick(string id)
        {
            if (_wordApp == null || _wordApp.ActiveWindow == null) return;

            if (_aboutWindow == null)
            {
                var aboutViewModel = new WindowAboutViewModel();
                _aboutWindow = new WindowAbout(aboutViewModel);

                // Cancelling the close and hiding instead keeps the cached instance usable for the
                // next ShowDialog. Only a Tag of ClosingByWord lets the window really close.
                _aboutWindow.Closing += (s, e) =>
                {
                    if (_aboutWindow.Tag?.ToString() != "ClosingByWord")
                    {
                        e.Cancel = true;
                        _aboutWindow.Hide();
                    }

                };
            }

            var helper = new System.Windows.Interop.WindowInteropHelper(_aboutWindow);

            // The owner is set on every call, so the window sits over whichever Word window is
            // active now.
            IntPtr hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd); 
            helper.Owner = hWnd;

            _aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Brings every part of the document in line with the per-document services. It loads any
        /// service not loaded yet, then fills the content controls, detail blocks, text templates
        /// and footer, and finishes with the summary table. A null document returns at once.
        /// </summary>
        private void UpdateAllFields(Document doc)
        {
            if (doc == null)
                return;
            // Each document has its own provider, so the services resolved here hold that
            // document's data only.
            var provider = DocumentScopeManager.GetProvider(doc);

            var companyDataSvc = provider.GetRequiredService<CompanyDataService>();
            var lineitemsDataSvc = provider.GetRequiredService<LineItemsDataService>();
            var invoiceSvc = provider.GetRequiredService<InvoiceDataService>();
            var advancedPaymentDataSvc = provider.GetRequiredService<AdvancedPaymentDataService>();
            var additionalChargesSvc = provider.GetRequiredService<AdditionalChargesDataService>();
            var miscDataSvc = provider.GetRequiredService<MiscDataService>();

            // All six data sets are loaded before any fill, because several fills combine more
            // than one of them.
            if (!lineitemsDataSvc.IsLoaded)
                lineitemsDataSvc.LoadLineItemsData(doc);
            if (!additionalChargesSvc.IsLoaded)
                additionalChargesSvc.LoadAdditionalChargesData(doc);
            if (!advancedPaymentDataSvc.IsLoaded)
                advancedPaymentDataSvc.LoadAdvancedPaymentData(doc);
            if (!invoiceSvc.IsLoaded)
                invoiceSvc.LoadInvoiceData(doc);
            if (!companyDataSvc.IsLoaded)
                companyDataSvc.LoadCompanyData();
            if (!miscDataSvc.IsLoaded)
                miscDataSvc.LoadMiscData(doc);

            // Invoice data goes through FillContentControls first and company data near the end,
            // using the same helper with a different model.
            WordContentControlHelper.FillContentControls(doc, invoiceSvc.InvoiceData);
            WordContentControlHelper.FillDetails(doc, companyDataSvc.CompanyData, invoiceSvc.InvoiceData, "detailsBlock");
            WordContentControlHelper.FillReferenceBlock(doc, invoiceSvc.InvoiceData, "ReferenceBlock");
            WordContentControlHelper.FillDeliveryDetails(doc, invoiceSvc.InvoiceData, "deliveryBlock");
            WordContentControlHelper.FillPaymentDetails(doc, companyDataSvc.CompanyData, invoiceSvc.InvoiceData, "PaymentDetails");
            WordContentControlHelper.FillTextTemplates(doc, miscDataSvc.MiscData,
                "SalutationText", "IntroText", "EndingText");
            WordContentControlHelper.FillContentControls(doc, companyDataSvc.CompanyData);
            WordContentControlHelper.FillFooterControls(doc, companyDataSvc.CompanyData, "FooterTax", "FooterReg", "FooterPaymentdetails");
            // The summary comes last and loads any of its inputs that are still missing by itself.
            UpdateSummaryTable(doc);
        }

        /// <summary>
        /// Exports the active document as an XML e-invoice or a PDF. Before exporting, it refreshes
        /// all fields and collects the six data sets. It is async void because the ribbon calls it
        /// as an event handler, so export failures are reported only through the catch below.
        /// </summary>
        public async void HandleOnExportClicked(string id, bool isXRechnung)
        {
            if (_wordApp == null || _wordApp.ActiveDocument == null)
                return;

            var doc = _wordApp.ActiveDocument;

            try
            {
                // Refreshing first makes the visible document match the data that goes into the
                // export.
                UpdateAllFields(doc);

                // The null-forgiving value is never used. The branch below either assigns
                // exportData or returns.
                ExportData exportData = null!;
                var provider = DocumentScopeManager.GetProvider(doc);

                var companyDataSvc = provider.GetRequiredService<CompanyDataService>();
                var lineitemsDataSvc = provider.GetRequiredService<LineItemsDataService>();
                var invoiceSvc = provider.GetRequiredService<InvoiceDataService>();
                var advancedPaymentDataSvc = provider.GetRequiredService<AdvancedPaymentDataService>();
                var additionalChargesSvc = provider.GetRequiredService<AdditionalChargesDataService>();
                var miscDataSvc = provider.GetRequiredService<MiscDataService>();

                if (!lineitemsDataSvc.IsLoaded)
                    lineitemsDataSvc.LoadLineItemsData(doc);
                if (!additionalChargesSvc.IsLoaded)
                    additionalChargesSvc.LoadAdditionalChargesData(doc);
                if (!advancedPaymentDataSvc.IsLoaded)
                    advancedPaymentDataSvc.LoadAdvancedPaymentData(doc);
                if (!invoiceSvc.IsLoaded)
                    invoiceSvc.LoadInvoiceData(doc);
                if (!companyDataSvc.IsLoaded)
                    companyDataSvc.LoadCompanyData();
                if (!miscDataSvc.IsLoaded)
                    miscDataSvc.LoadMiscData(doc);

                // All six data sets are needed. If any is null, the method returns without a
                // message or export.
                if (lineitemsDataSvc.LineItems != null && additionalChargesSvc.AdditionalChargesData != null &&
                    advancedPaymentDataSvc.AdvancedPaymentData != null && invoiceSvc.InvoiceData != null &&
                    companyDataSvc.CompanyData != null && miscDataSvc.MiscData != null)
                {
                    exportData = new ExportData(
                        companyDataSvc.CompanyData, invoiceSvc.InvoiceData, additionalChargesSvc.AdditionalChargesData,
                        advancedPaymentDataSvc.AdvancedPaymentData, miscDataSvc.MiscData, lineitemsDataSvc.LineItems);
                }
                else
                {
                    return;
                }

                // A blank invoice number falls back to "Rechnung". Every character invalid in a
                // file name becomes '_', so for example "RE/17:A" turns into "RE_17_A".
                string initialFilename = string.IsNullOrWhiteSpace(invoiceSvc.InvoiceData.InvoiceNumber)
                    ? "Rechnung" : invoiceSvc.InvoiceData.InvoiceNumber;
                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    initialFilename = initialFilename.Replace(c, '_');
                }

                // The user's setting is saved so both export branches can restore it in their
                // finally blocks.
                var prevPrintHiddenText = _wordApp.Options.PrintHiddenText;

                string? savePath;
                if (isXRechnung)
                {
                    savePath = ShowSaveDialog("xml", initialFilename);
                    if (savePath == null)
                        return;

                    try
                    {
                        // Hidden-text printing is turned off and the Edit/Delete buttons are
                        // hidden so they stay out of the exported output. The finally restores
                        // both, even if the export throws.
                        _wordApp.Options.PrintHiddenText = false;
                        SetInvoiceActionControlsHidden(doc, true);
                        // The third argument selects the XML export. The awaited call returns
                        // control to Word's message loop until it finishes.
                        await exportData.ExportInvoice(savePath, doc, true);
                    }
                    finally
                    {
                        SetInvoiceActionControlsHidden(doc, false);
                        _wordApp.Options.PrintHiddenText = prevPrintHiddenText;
                    }
                }
                else
                {
                    // Cancelling the save dialog returns with no export and no message, before any
                    // Word option is changed.
                    savePath = ShowSaveDialog("pdf", initialFilename);
                    if (savePath == null)
                        return;

                    try
                    {
                        _wordApp.Options.PrintHiddenText = false;
                        SetInvoiceActionControlsHidden(doc, true);
                        // The PDF branch differs from the XML one only in the dialog type and the
                        // false passed here.
                        await exportData.ExportInvoice(savePath, doc, false);
                    }
                    finally
                    {
                        SetInvoiceActionControlsHidden(doc, false);
                        _wordApp.Options.PrintHiddenText = prevPrintHiddenText;
                    }
                }

                // Shown only after the awaited export has completed without an exception.
                System.Windows.MessageBox.Show(
                    "Rechnung erfolgreich erstellt.",
                    "Rechnung erstellt",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    "Die Rechnung konnte nicht exportiert werden.\n\n" + ex.Message,
                    "GarriNia – Exportfehler",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows a Save dialog that starts on the Desktop and returns the chosen path, or null when
        /// cancelled. "xml" gets XML settings and any other value gets PDF settings. The dialog
        /// adds the extension when it is missing and asks before overwriting an existing file.
        /// </summary>
        private static string? ShowSaveDialog(string exportOption, string initialFilename)
        {
            string filter;
            string defaultExt;
            string title;
            string initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            if (exportOption == "xml")
            {
                defaultExt = ".xml";
                title = "X-Rechnung exportieren";
                filter = "X-Rechnung (.xml)|*.xml";
            }
            else
            {
                defaultExt = ".pdf";
                title = "ZUGFeRD-PDF exportieren";
                filter = "PDF-Dateien (.pdf)|*.pdf";
            }

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = title,
                FileName = initialFilename,
                DefaultExt = defaultExt,
                Filter = filter,
                InitialDirectory = initialDir,
                AddExtension = true,
                OverwritePrompt = true,
            };

            // ShowDialog returns a nullable bool. Only an explicit true counts as a confirmed
            // path.
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                return dlg.FileName;
            }
            return null;
        }

        /// <summary>
        /// Shows the license window, which is created once and reused like the about window and
        /// owned by the active Word window. A true dialog result invalidates the ribbon so its
        /// callbacks are queried again.
        /// </summary>
        public void HandleOnLicenseButtonClicked(string id)
        {
            if (_wordApp == null || _wordApp.ActiveWindow == null) return;
            if (_licenseWindow == null)
            {
                var licensewindowViewModel = new WindowLicenseViewModel();
                _licenseWindow = new WindowLicense(licensewindowViewModel);
            }

            var helper = new System.Windows.Interop.WindowInteropHelper(_licenseWindow);

            IntPtr hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd); 
            helper.Owner = hWnd;


            // Cancelling the close and hiding instead keeps the cached instance usable for the
            // next ShowDialog. Only a Tag of ClosingByWord lets the window really close.
            _licenseWindow.Closing += (s, e) =>
            {
                if (_licenseWindow.Tag?.ToString() != "ClosingByWord")
                {
                    e.Cancel = true;
                    _licenseWindow.Hide();
                }
            };

            var result = _licenseWindow.ShowDialog();

           
            // Any other result, such as a hidden or cancelled window, leaves the ribbon as it was.
            if (result == true)
            {
                _ribbon?.Invalidate();
            }
        }

        /// <summary>
        /// Shows the help pane for the active window. It uses the same per-window cache and
        /// liveness probe as the data panes, but no document binding or event wiring.
        /// </summary>
        public void HandleHelpClicked(string controlId)
        {
            if (_wordApp == null || _wordApp.ActiveWindow == null) return;

            int winHwnd = _wordApp.ActiveWindow.Hwnd;
            Microsoft.Office.Core.CustomTaskPane? taskPane = null;

            if (_helpTaskPanes.ContainsKey(winHwnd))
            {
                taskPane = _helpTaskPanes[winHwnd];

                try
                {
                    // The read only tests whether the cached pane still works. A throw drops the
                    // entry so the pane is rebuilt below.
                    var isVisible = taskPane.Visible;
                }
                catch
                {
                    _helpTaskPanes.Remove(winHwnd);
                    taskPane = null;
                }
            }

            if (taskPane == null)
            {
                try
                {
                    taskPane = GarriNiaConnect.TaskPaneFactory.CreateCTP("GarriNia.UI.HelpTaskPane", "Hilfe");

                    taskPane.Width = 500;
                    taskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;

                    _helpTaskPanes.Add(winHwnd, taskPane);
                }
                catch (Exception ex)
                {
                    // Unlike the data panes, errors here use a WPF message box. The method returns
                    // without caching a pane.
                    System.Windows.MessageBox.Show(ex.Message, "WPF-Fehler");
                    return;
                }
            }

            taskPane.Visible = true;
        }

        /// <summary>
        /// Writes one line item into a table row and formats it. The row must have at least seven
        /// cells, in this order: position, description, unit price, quantity, unit, VAT rate and
        /// line total.
        /// </summary>
        private static void FillAndFormatRow(Row row, InvoiceLineItem item)
        {
            Cell posCell = row.Cells[1];
            Cell descCell = row.Cells[2];
            Cell unitPriceCell = row.Cells[3];
            Cell qtyCell = row.Cells[4];
            Cell unitCell = row.Cells[5];
            Cell vatCell = row.Cells[6];
            Cell totalCell = row.Cells[7];

            posCell.Range.Text = item.PosNumber;

            // Money values use German grouping and two decimals, so 1234.5 becomes "1.234,50".
            unitPriceCell.Range.Text = item.UnitPrice.ToString("N2", new System.Globalization.CultureInfo("de-DE"));
            qtyCell.Range.Text = item.Quantity.ToString();
            unitCell.Range.Text = item.Unit;
            // The rate is printed with a trailing percent sign, so 19 becomes "19 %".
            vatCell.Range.Text = item.VATRate.ToString() + " %";
            totalCell.Range.Text = item.LineTotal.ToString("N2", new System.Globalization.CultureInfo("de-DE"));

            var articleName = item.ArticleName;
            // The article-number line exists only when a number is set. It is styled as the second
            // paragraph further below.
            var artNrLine = string.IsNullOrWhiteSpace(item.ArticleNumber) ? string.Empty : "Art.-Nr.: " + item.ArticleNumber;
            var articleDesc = item.ArticleDescription;
            var addInfoLine = string.Empty;

            // With both dates, the period line shows the start as day.month, plus the year only
            // when start and end fall in different years. The end uses DateOnly's default
            // current-culture format.
            if (item.ArticleStartDate.HasValue && item.ArticleEndDate.HasValue)
            {
                var start = DateOnly.FromDateTime(item.ArticleStartDate.Value);
                var end = DateOnly.FromDateTime(item.ArticleEndDate.Value);

                if (start.Year != end.Year)
                {
                    addInfoLine = $"Leistungszeitraum: {start:dd.MM.yyyy} - {end}";
                }
                else
                {
                    addInfoLine = $"Leistungszeitraum: {start:dd.MM} - {end}";
                }
            }
            else if (item.ArticleStartDate.HasValue || item.ArticleEndDate.HasValue)
            {
                // With only one date set, that date is printed as a single service date in
                // DateOnly's default format.
                string dateStr = item.ArticleStartDate.HasValue
                    ? $"{DateOnly.FromDateTime(item.ArticleStartDate.Value)}"
                    : item.ArticleEndDate.HasValue
                    ? $"{DateOnly.FromDateTime(item.ArticleEndDate.Value)}"
                    : string.Empty;
                addInfoLine = "Leistungsdatum: " + dateStr;
            }

            // A tax note is added only when the VAT category is not "S" (compared
            // case-insensitively, and a null code also counts as not "S") and a reason text is
            // present.
            var taxReasonLine = !string.Equals(item.VATCategoryCode, "S", StringComparison.OrdinalIgnoreCase) &&
                                !string.IsNullOrWhiteSpace(item.VATReasonText)
                ? "Steuerhinweis: " + item.VATReasonText.Trim()
                : string.Empty;
            {
                // The parts are joined with "\r", which Word turns into separate paragraphs. Blank
                // parts are dropped, so the paragraph count equals the number of non-blank parts.
                var joinedLines = string.Join(
                    "\r",
                    new[]
                    {
                        articleName,
                        artNrLine,
                        articleDesc,
                        addInfoLine,
                        taxReasonLine
                    }
                    .Where(l => !string.IsNullOrWhiteSpace(l))
                );

                descCell.Range.Text = joinedLines;
            }

            // Because blank parts were dropped, idx moves forward only for lines that exist, in
            // the order they were joined. For example, a name plus a description with no article
            // number gives paragraph 1 bold and paragraph 2 styled as the description.
            int paraCount = descCell.Range.Paragraphs.Count;

            // The first paragraph is always made bold at size 10, whichever line ended up first.
            if (paraCount >= 1)
            {
                descCell.Range.Paragraphs[1].Range.Font.Bold = 1;
                descCell.Range.Paragraphs[1].Range.Font.Size = 10;
                descCell.Range.Paragraphs[1].SpaceAfter = 2;
            }
            {
                int idx = 2;

                // Every step checks paraCount, so styling never asks for a paragraph beyond those
                // the cell actually holds.
                if (!string.IsNullOrWhiteSpace(artNrLine) && paraCount >= idx)
                {
                    descCell.Range.Paragraphs[idx].Range.Font.Bold = 0;
                    descCell.Range.Paragraphs[idx].Range.Font.Italic = 1;
                    descCell.Range.Paragraphs[idx].Range.Font.Size = 8.5f;
                    descCell.Range.Paragraphs[idx].Range.Font.ColorIndex = WdColorIndex.wdGray50;
                    descCell.Range.Paragraphs[idx].SpaceAfter = 2;
                    idx++;
                }

                if (!string.IsNullOrWhiteSpace(articleDesc) && paraCount >= idx)
                {
                    descCell.Range.Paragraphs[idx].Range.Font.Bold = 0;
                    descCell.Range.Paragraphs[idx].Range.Font.Italic = 0;
                    descCell.Range.Paragraphs[idx].Range.Font.Size = 9.5f;
                    descCell.Range.Paragraphs[idx].Range.Font.ColorIndex = WdColorIndex.wdAuto;
                    descCell.Range.Paragraphs[idx].SpaceAfter = 2;
                    idx++;
                }

                if (!string.IsNullOrWhiteSpace(addInfoLine) && paraCount >= idx)
                {
                    descCell.Range.Paragraphs[idx].Range.Font.Bold = 0;
                    descCell.Range.Paragraphs[idx].Range.Font.Italic = 1;
                    descCell.Range.Paragraphs[idx].Range.Font.Size = 8.5f;
                    descCell.Range.Paragraphs[idx].Range.Font.ColorIndex = WdColorIndex.wdGray50;
                    descCell.Range.Paragraphs[idx].SpaceAfter = 0;
                    idx++;
                }
                // The tax note is the last possible line, so idx is not advanced after it.
                if (!string.IsNullOrWhiteSpace(taxReasonLine) && paraCount >= idx)
                {
                    var para = descCell.Range.Paragraphs[idx];
                    para.Range.Font.Bold = 0;
                    para.Range.Font.Italic = 1;
                    para.Range.Font.Size = 8.5f;
                    para.Range.Font.ColorIndex = WdColorIndex.wdGray50;
                    para.SpaceAfter = 0;
                }
            }
            // Numbers are right-aligned, the unit is left-aligned and the VAT rate is centred.
            unitPriceCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
            qtyCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
            unitCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;

            vatCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
            totalCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;

            // The five value cells use Consolas at size 10, not bold. This resets any bold carried
            // over from a copied row.
            unitPriceCell.Range.Font.Name = "Consolas";
            unitPriceCell.Range.Font.Size = 10;
            unitPriceCell.Range.Font.Bold = 0;

            qtyCell.Range.Font.Name = "Consolas";
            qtyCell.Range.Font.Size = 10;
            qtyCell.Range.Font.Bold = 0;

            unitCell.Range.Font.Name = "Consolas";
            unitCell.Range.Font.Size = 10;
            unitCell.Range.Font.Bold = 0;

            vatCell.Range.Font.Name = "Consolas";
            vatCell.Range.Font.Size = 10;
            vatCell.Range.Font.Bold = 0;

            totalCell.Range.Font.Name = "Consolas";
            totalCell.Range.Font.Size = 10;
            totalCell.Range.Font.Bold = 0;
        }

        /// <summary>
        /// Adds a new row above the table's last row, fills it from the item and puts Edit and
        /// Delete buttons in cells 8 and 9. The table has to sit inside the InvoiceTableAnchor
        /// content control. Without an anchor, or with an anchor that holds no table, nothing is
        /// added.
        /// </summary>
        public void AppendDataRow(Document doc, InvoiceLineItem item, string positionId)
        {
            Table? tbl = null;

            // Only the first control with this title is used.
            var anchors = doc.SelectContentControlsByTitle("InvoiceTableAnchor");
            if (anchors.Count > 0)
            {
                var anchor = anchors[1];
                try
                {
                    // The anchor is unlocked because its locks block edits to the table inside it.
                    // The finally relocks it on every path, including the early return.
                    anchor.LockContents = false;
                    anchor.LockContentControl = false;

                    if (anchor.Range.Tables.Count > 0)
                    {
                        tbl = anchor.Range.Tables[1];
                    }
                    else
                    {
                        anchor.LockContents = true;
                        return;
                    }

                    var rCount = tbl.Rows.Count;

                    // Insertion goes through the application's Selection, which belongs to the
                    // active window. So doc must be the document shown there.
                    tbl.Rows[rCount].Select();

                    _wordApp.Selection.InsertRowsAbove(1);
                    // After InsertRowsAbove the selection covers the new row, which is taken as
                    // the row to fill.
                    var newRow = _wordApp.Selection.Rows[1];
                    FillAndFormatRow(newRow, item);

                    // Cells 8 and 9 hold the buttons. MoveEnd by -1 drops the end-of-cell mark, so
                    // the new content controls sit inside the cells.
                    var cellRangeEdit = newRow.Cells[8].Range;
                    var cellRangeDelete = newRow.Cells[9].Range;
                    cellRangeEdit.MoveEnd(WdUnits.wdCharacter, -1);
                    cellRangeDelete.MoveEnd(WdUnits.wdCharacter, -1);
                    // Buttons are tagged with item.Id. That tag is what the edit, update and
                    // delete paths later use to find the row.
                    AddInvoiceButtons(doc, cellRangeEdit, cellRangeDelete, item.Id);
                }
                finally
                {
                    if (anchor != null)
                    {
                        anchor.LockContents = true;
                        anchor.LockContentControl = true;
                        anchor.Dispose();
                        anchors.Dispose();
                    }
                }
            }
            // Releases the table wrapper, which stays null when no anchor was found.
            tbl?.Dispose();
        }

        /// <summary>
        /// Creates two locked rich-text content controls that act as row buttons, tagged
        /// Edit_&lt;id&gt; and Delete_&lt;id&gt;. The enter handler, UpdateDataRow and
        /// SetInvoiceActionControlsHidden all find them by these tag prefixes.
        /// </summary>
        public static void AddInvoiceButtons(Document doc, Range cellRangeEdit, Range cellRangeDelete, string positionId)
        {
            var btnEdit = doc.ContentControls.Add(WdContentControlType.wdContentControlRichText, cellRangeEdit);
            btnEdit.Tag = "Edit_" + positionId;
            btnEdit.Title = "Bearbeiten";
            btnEdit.Range.Text = "✏️";
            // With both locks set, the user can neither edit the symbol nor delete the control.
            btnEdit.LockContents = true;
            btnEdit.LockContentControl = true;
            btnEdit.Dispose();

            var btnDelete = doc.ContentControls.Add(WdContentControlType.wdContentControlRichText, cellRangeDelete);
            btnDelete.Tag = "Delete_" + positionId;
            btnDelete.Title = "Löschen";
            btnDelete.Range.Text = "🗑️";
            btnDelete.LockContents = true;
            btnDelete.LockContentControl = true;
            btnDelete.Dispose();
        }

        /// <summary>
        /// Finds the row holding the item's Edit_ button and rewrites its cells in place. If no
        /// such button exists, the document is left unchanged.
        /// </summary>
        private void UpdateDataRow(Document doc, InvoiceLineItem item)
        {
            var btnEditCC = doc.SelectContentControlsByTag("Edit_" + item.Id);
            if (btnEditCC.Count == 0)
                return;

            var cc = btnEditCC[1];
            // The button's row is the item's row, so no table search is needed.
            var row = cc.Range.Rows[1];

            var anchors = doc.SelectContentControlsByTitle("InvoiceTableAnchor");
            var anchor = anchors.Count > 0 ? anchors[1] : null;

            try
            {
                // A missing anchor is allowed here. The row is then filled without changing any
                // lock.
                if (anchor != null)
                {
                    anchor.LockContents = false;
                    anchor.LockContentControl = false;
                }
                FillAndFormatRow(row, item);
            }
            finally
            {
                if (anchor != null)
                {
                    anchor.LockContents = true;
                    anchor.LockContentControl = true;
                    anchor.Dispose();
                }
                cc.Dispose();
                btnEditCC.Dispose();
                anchors.Dispose();
            }
        }

        /// <summary>
        /// Schedules a subtotal row on the dispatcher at Background priority, so it runs after the
        /// current event has finished. With a target position, the row goes directly below that
        /// item's row. Otherwise it goes above the table's last row. Any error inside is swallowed,
        /// and the anchor is relocked in the finally.
        /// </summary>
        public void InsertSubtotalRow(Document doc, string? targetPositionId = null)
        {
            // Column 7 holds the line totals that get summed and also marks the end of the merged
            // label span.
            int totalColumnIndex = 7;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ContentControls? anchors = null;
                ContentControl? anchor = null;

                try
                {
                    anchors = doc.SelectContentControlsByTitle("InvoiceTableAnchor");
                    if (anchors.Count == 0) return;

                    anchor = anchors[1];
                    anchor.LockContents = false;
                    anchor.LockContentControl = false;

                    var tbl = anchor.Range.Tables[1];
                    Row? insertedRow = null;

                    // If the target position has no Edit_ button, insertedRow stays null and the
                    // row falls back to the default position above the last row.
                    if (!string.IsNullOrEmpty(targetPositionId))
                    {
                        var edits = doc.SelectContentControlsByTag("Edit_" + targetPositionId);
                        if (edits.Count > 0)
                        {
                            var cc = edits[1];
                            var targetRow = cc.Range.Rows[1];

                            // The target row's button controls are unlocked for the insertion and
                            // relocked right after it.
                            var controlsInRow = new System.Collections.Generic.List<ContentControl?>();
                            foreach (ContentControl? ctrl in targetRow.Range.ContentControls)
                            {
                                ctrl.LockContentControl = false;
                                ctrl.LockContents = false;
                                controlsInRow.Add(ctrl);
                            }

                            targetRow.Select();
                            _wordApp.Selection.InsertRowsBelow(1);
                            insertedRow = _wordApp.Selection.Rows[1];

                            // All cells of the new row are cleared, so the subtotal label and
                            // value are the only content written into it.
                            for (int c = 1; c <= insertedRow.Cells.Count; c++)
                            {
                                insertedRow.Cells[c].Range.Text = string.Empty;
                            }

                            foreach (var ctrl in controlsInRow)
                            {
                                ctrl.LockContents = true;
                                ctrl.LockContentControl = true;
                            }

                            cc.Dispose();
                            edits.Dispose();
                        }
                    }

                    if (insertedRow == null)
                    {
                        var rCount = tbl.Rows.Count;
                        tbl.Rows[rCount].Select();
                        _wordApp.Selection.InsertRowsAbove(1);
                        insertedRow = _wordApp.Selection.Rows[1];

                        for (int c = 1; c <= insertedRow.Cells.Count; c++)
                        {
                            insertedRow.Cells[c].Range.Text = string.Empty;
                        }
                    }

                    // Zwischensumme übernehmen
                    decimal subtotal = 0m;
                    // The loop walks upward from the row above the new one and stops before row 1,
                    // the header row. It also stops at an earlier subtotal row, so each subtotal
                    // covers only the items since the previous one. For example, rows with totals
                    // "10,00", "5,50" and "1.234,50" give 1.250,00.
                    for (int r = insertedRow.Index - 1; r > 1; r--)
                    {
                        var prevRow = tbl.Rows[r];
                        if (CleanWordText(prevRow.Cells[1].Range.Text).Contains("Zwischensumme:")) break;

                        // Cells that are not German-formatted numbers (a euro sign is allowed) are
                        // skipped, not counted as zero.
                        if (prevRow.Cells.Count >= totalColumnIndex &&
                            decimal.TryParse(CleanWordText(prevRow.Cells[totalColumnIndex].Range.Text).Replace("€", "").Trim(), System.Globalization.NumberStyles.Number, new System.Globalization.CultureInfo("de-DE"), out var val))
                        {
                            subtotal += val;
                        }
                    }

                    // Merging cells 1 to 6 renumbers the rest. The old total cell becomes cell 2
                    // and the old second button cell becomes cell 4, which is why those indexes
                    // are used below.
                    insertedRow.Cells[1].Merge(insertedRow.Cells[totalColumnIndex - 1]);
                    insertedRow.Cells[1].Range.Text = "Zwischensumme:";
                    insertedRow.Cells[1].Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                    insertedRow.Cells[1].Range.Font.Bold = 1;

                    insertedRow.Cells[2].Range.Text = subtotal.ToString("N2", new System.Globalization.CultureInfo("de-DE"));
                    insertedRow.Cells[2].Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                    insertedRow.Cells[2].Range.Font.Name = "Consolas";
                    insertedRow.Cells[2].Range.Font.Size = 10;
                    insertedRow.Cells[2].Range.Font.Bold = 1;

                    var cellForButtons = insertedRow.Cells[4].Range;
                    cellForButtons.MoveEnd(WdUnits.wdCharacter, -1);
                    var deleteBtn = doc.ContentControls.Add(WdContentControlType.wdContentControlRichText, cellForButtons);
                    // The GUID makes each subtotal's tag unique. The Delete_Subtotal_ prefix tells
                    // the enter handler that this row has no line item behind it.
                    deleteBtn.Tag = $"Delete_Subtotal_{Guid.NewGuid()}";
                    deleteBtn.Title = "Löschen";
                    deleteBtn.Range.Text = "🗑️";
                    deleteBtn.LockContents = true;
                    deleteBtn.LockContentControl = true;
                    deleteBtn.Dispose();
                }
                catch (Exception) { /* ignored */ }
                finally
                {
                    if (anchor != null)
                    {
                        anchor.LockContents = true;
                        anchor.LockContentControl = true;
                        anchor.Dispose();
                    }
                    if (anchors != null)
                    {
                        anchors.Dispose();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private string CleanWordText(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("\r", "").Replace("\u0007", "").Trim();
        }

        /// <summary>
        /// Finds the open document registered under documentId and runs action on it. Returns true
        /// only when action ran. It returns false for a blank id or when no document matches, and
        /// also when the lookup or the action throws, because those exceptions are swallowed.
        /// </summary>
        private bool WithDocumentById(string documentId, Action<Document> action)
        {
            if (string.IsNullOrWhiteSpace(documentId))
            {
                return false;
            }

            // A null action throws only after the blank-id check, so a blank id with a null action
            // still returns false.
            ArgumentNullException.ThrowIfNull(action);

            Documents? documents = null;
            try
            {
                documents = _wordApp.Documents;
                for (int i = 1; i <= documents.Count; i++)
                {
                    Document? candidate = null;
                    try
                    {
                        candidate = documents[i];
                        if (!DocumentScopeManager.IsDocumentRegisteredAs(candidate, documentId))
                        {
                            continue;
                        }

                        action(candidate);
                        return true;
                    }
                    catch (Exception)
                    {
                        // An exception on any candidate ends the whole search with false. The
                        // documents after it are not tried.
                        return false; 
                    }
                    finally
                    {
                        // Each candidate wrapper is disposed right after its visit, so action must
                        // not keep the Document beyond its call.
                        candidate?.Dispose();
                    }
                }

                return false;
            }
            finally
            {
                documents?.Dispose();
            }
        }

        /// <summary>
        /// Hides or shows every control whose tag starts with Edit_ or Delete_, including subtotal
        /// delete buttons, by setting Font.Hidden on its range. Each control's content lock is
        /// lifted only around the change and restored if it was set. The export path pairs this
        /// with PrintHiddenText off.
        /// </summary>
        private static void SetInvoiceActionControlsHidden(Document doc, bool hidden)
        {
            ContentControls? anchors = null;
            ContentControl? anchor = null;
            ContentControls? allControls = null;

            try
            {
                anchors = doc.SelectContentControlsByTitle("InvoiceTableAnchor");
                if (anchors.Count > 0)
                {
                    anchor = anchors[1];
                    // The anchor's content lock is lifted for the whole loop, because the buttons
                    // sit inside its table.
                    if (anchor.LockContents)
                    {
                        anchor.LockContents = false;
                    }
                }

                allControls = doc.ContentControls;
                for (int i = 1; i <= allControls.Count; i++)
                {
                    ContentControl? cc = null;
                    Range? range = null;

                    try
                    {
                        cc = allControls[i];
                        // A null tag counts as empty, so untagged controls are skipped.
                        string tag = cc.Tag ?? string.Empty;
                        if (!tag.StartsWith("Edit_", StringComparison.Ordinal) &&
                            !tag.StartsWith("Delete_", StringComparison.Ordinal))
                        {
                            continue;
                        }

                        bool wasLocked = cc.LockContents;
                        try
                        {
                            if (wasLocked)
                            {
                                cc.LockContents = false;
                            }

                            range = cc.Range;
                            range.Font.Hidden = hidden ? 1 : 0;
                        }
                        finally
                        {
                            if (wasLocked)
                            {
                                cc.LockContents = true;
                            }
                        }
                    }
                    finally
                    {
                        range?.Dispose();
                        cc?.Dispose();
                    }
                }
            }
            finally
            {
                if (anchor != null)
                {
                    // The anchor's content lock is always set back to true, whatever its state was
                    // before.
                    anchor.LockContents = true;
                }

                allControls?.Dispose();
                anchor?.Dispose();
                anchors?.Dispose();
            }
        }

        /// <summary>
        /// Makes sure the document variable named by DocumentMarker holds DocumentMarkerValue. An
        /// existing variable with exactly that name (ordinal comparison) is overwritten, and
        /// otherwise a new one is added.
        /// </summary>
        private static void MarkAsGarriNiaDocument(Document document)
        {
            Variables? variables = null;
            Variable? variable = null;

            try
            {
                variables = document.Variables;
                for (int i = 1; i <= variables.Count; i++)
                {
                    variable = variables[i];
                    try
                    {
                        if (string.Equals(variable.Name, GarriNiaDocumentHelper.DocumentMarker, StringComparison.Ordinal))
                        {
                            variable.Value = GarriNiaDocumentHelper.DocumentMarkerValue;
                            // On this early return the inner finally still disposes the variable
                            // and sets it to null, so the outer finally does not dispose it a
                            // second time.
                            return;
                        }
                    }
                    finally
                    {
                        variable.Dispose();
                        variable = null;
                    }
                }

                variable = variables.Add(
                    GarriNiaDocumentHelper.DocumentMarker,
                    GarriNiaDocumentHelper.DocumentMarkerValue);
            }
            finally
            {
                variable?.Dispose();
                variables?.Dispose();
            }
        }

        /// <summary>
        /// Releases every pane in the dictionary and then empties it. The hosted control is
        /// disposed if it supports that, then the pane is deleted. A failure on one pane is
        /// ignored, so the remaining panes are still handled.
        /// </summary>
        private static void DeleteTaskPanes(Dictionary<int, Microsoft.Office.Core.CustomTaskPane> panes)
        {
            foreach (var pane in panes.Values)
            {
                try
                {
                    if (pane.ContentControl is IDisposable d)
                        d.Dispose();
                    pane.Delete();
                }
                catch (Exception) { }
            }
            panes.Clear();
        }

        /// <summary>
        /// Löscht asynchron eine Rechnungs-Zeile über ein Delete_-Tag.
        /// </summary>
        private void DeleteInvoiceRowDeferred(
            string documentId,
            string deleteTag,
            string? positionId,
            bool isSubtotal)
        {
            // The work runs at Background priority, after the enter event handler has returned.
            // The document is then found again by id, because the wrapper used inside the event
            // has already been disposed by then.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                WithDocumentById(documentId, currentDocument =>
                {
                    ContentControls? deleteControls = null;
                    ContentControl? deleteControl = null;
                    Range? deleteRange = null;
                    Rows? rows = null;
                    Row? rowToDelete = null;
                    ContentControls? anchors = null;
                    ContentControl? anchor = null;
                    Range? rowRange = null;
                    ContentControls? rowControls = null;

                    try
                    {
                        // The button is looked up again by its tag. If it is already gone, for
                        // example because the row was deleted earlier, nothing happens.
                        deleteControls = currentDocument.SelectContentControlsByTag(deleteTag);
                        if (deleteControls.Count == 0)
                        {
                            return;
                        }

                        deleteControl = deleteControls[1];
                        deleteRange = deleteControl.Range;

                        rows = deleteRange.Rows;
                        if (rows.Count == 0)
                        {
                            return;
                        }

                        rowToDelete = rows[1];

                        // The anchor is unlocked first, because its locks block edits to the table
                        // it contains.
                        anchors = currentDocument.SelectContentControlsByTitle("InvoiceTableAnchor");
                        if (anchors.Count > 0)
                        {
                            anchor = anchors[1];
                            anchor.LockContents = false;
                            anchor.LockContentControl = false;
                        }

                        rowRange = rowToDelete.Range;
                        rowControls = rowRange.ContentControls;
                        // Locked content controls cannot be removed, so every control in the row
                        // is unlocked before the row is deleted.
                        for (int i = 1; i <= rowControls.Count; i++)
                        {
                            ContentControl? innerControl = null;
                            try
                            {
                                innerControl = rowControls[i];
                                innerControl.LockContents = false;
                                innerControl.LockContentControl = false;
                            }
                            finally
                            {
                                innerControl?.Dispose();
                            }
                        }

                        rowToDelete.Delete();

                        // Only item rows have a matching entry in the line-item list. Subtotal
                        // rows are removed from the table alone.
                        if (!isSubtotal && !string.IsNullOrWhiteSpace(positionId))
                        {
                            var lineItemsSvc = DocumentScopeManager.GetProvider(currentDocument)
                                .GetRequiredService<LineItemsDataService>();

                            // The item is removed from the in-memory list. It reaches the document
                            // the next time the line items are saved, for example in
                            // OnDocumentBeforeSave.
                            var toRemove = lineItemsSvc.LineItems?.LineItems
                                .FirstOrDefault(x => x.Id == positionId);

                            if (toRemove != null)
                            {
                                lineItemsSvc.LineItems?.LineItems.Remove(toRemove);
                            }
                        }

                        // The summary is rebuilt from the list without the deleted item.
                        UpdateSummaryTable(currentDocument);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    finally
                    {
                        // Relocking errors are swallowed, so the disposals below always run.
                        if (anchor != null)
                        {
                            try
                            {
                                anchor.LockContents = true;
                                anchor.LockContentControl = true;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        rowControls?.Dispose();
                        rowRange?.Dispose();
                        rowToDelete?.Dispose();
                        rows?.Dispose();
                        deleteRange?.Dispose();
                        deleteControl?.Dispose();
                        deleteControls?.Dispose();
                        anchor?.Dispose();
                        anchors?.Dispose();
                    }
                });
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Moves the content-control enter subscription to the active document. The previous
        /// document is unhooked and released first, and the active document is hooked only if any
        /// document is open. The ribbon is invalidated so its callbacks are queried again for the
        /// new document.
        /// </summary>
        private void OnDocumentChanged()
        {
            if (_activeDocWithEvents != null)
            {
                _activeDocWithEvents.ContentControlOnEnterEvent -= OnContentControlOnEnter;
                _activeDocWithEvents.Dispose();
                _activeDocWithEvents = null;
            }

            if (_wordApp.Documents.Count > 0)
            {
                _activeDocWithEvents = _wordApp.ActiveDocument;
                _activeDocWithEvents.ContentControlOnEnterEvent += OnContentControlOnEnter;
            }


            _ribbon?.Invalidate();
        }

        /// <summary>
        /// Routes clicks on the table's button controls. An Edit_ tag opens the line-item pane with
        /// that item loaded, and a Delete_ tag schedules a deferred row deletion. Any other tag, a
        /// blank tag or a failed Tag read is ignored.
        /// </summary>
        private void OnContentControlOnEnter(ContentControl cc)
        {
            string tag;
            try
            {
                tag = cc.Tag ?? string.Empty;
            }
            catch
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(tag))
                return;

            if (tag.StartsWith("Edit_", StringComparison.Ordinal))
            {
                // Slicing off the five characters of "Edit_" leaves the position id, so "Edit_abc"
                // gives "abc".
                string posId = tag[5..];

                Window window = null;
                Range cur = null;
                Range prev = null;

                try
                {
                    window = _wordApp.ActiveWindow;
                    if (window == null)
                        return;

                    int winHwnd = window.Hwnd;

                    // Passing false opens or reuses the pane without clearing it, and
                    // LoadItemForEdit then fills it with the clicked item.
                    HandleLineDataInvoiceClicked(posId, false);
                    if (_lineDataInputTaskPanes.TryGetValue(winHwnd, out var tp) &&
                        tp.ContentControl is GarriNia.UI.InvoiceDataInputTaskPaneControl wpfControl)
                    {
                        wpfControl.LoadItemForEdit(posId);
                    }
                    cur = cc.Range;

                    // The selection moves to the cell before the button, which takes the cursor
                    // out of the locked button control.
                    prev = cur.Previous(WdUnits.wdCell, 1);
                    prev?.Select();
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    prev?.Dispose();
                    cur?.Dispose();
                    window?.Dispose();
                }

                return;
            }

            if (tag.StartsWith("Delete_", StringComparison.Ordinal))
            {
                bool isSubtotal = tag.StartsWith("Delete_Subtotal_", StringComparison.Ordinal);
                // Slicing off the seven characters of "Delete_" leaves the position id. Subtotal
                // buttons get a null id because they have no line item.
                string? posId = isSubtotal ? null : tag[7..];

                string documentId;
                Document doc = null;
                Range sel = null;

                try
                {
                    doc = _wordApp.ActiveDocument;
                    if (doc == null)
                        return;

                    documentId = DocumentScopeManager.GetDocumentId(doc);

                    // The selection is collapsed to the start of the document, so the cursor is no
                    // longer inside the row that is about to be deleted.
                    sel = doc.Range(0, 0);
                    sel.Select();
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    sel?.Dispose();
                    doc?.Dispose();
                }

                // documentId is always assigned here, because every failing path in the try
                // returns. The deletion itself runs later on the dispatcher.
                DeleteInvoiceRowDeferred(documentId, tag, posId, isSubtotal);
            }
        }

        /// <summary>
        /// Before Word saves, line-item and invoice data are written into the document so they are
        /// saved with it. Errors are swallowed, and neither saveAsUI nor cancel is changed, so the
        /// save always goes ahead.
        /// </summary>
        private void OnDocumentBeforeSave(Document doc, ref bool saveAsUI, ref bool cancel)
        {
            try
            {
                var provider = DocumentScopeManager.GetProvider(doc);
                var lineItemsSvc = provider.GetRequiredService<LineItemsDataService>();
                var invoiceSvc = provider.GetRequiredService<InvoiceDataService>();
                lineItemsSvc.SaveLineItemsData(doc);
                invoiceSvc.SaveInvoiceData(doc);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Handles the line-item pane's update request for the document with the given id. A new
        /// item is appended as a row, and an edited item has its row rewritten. The summary is
        /// refreshed in both cases. If no open document matches the id, nothing happens.
        /// </summary>
        private void HostControl_OnRequestWordTableUpdate(string documentId, InvoiceLineItem item, bool isEditMode)
        {
            WithDocumentById(documentId, document =>
            {
                if (!isEditMode)
                {
                    AppendDataRow(document, item, item.Id);
                }
                else
                {
                    UpdateDataRow(document, item);
                }
                UpdateSummaryTable(document);
            });
        }

        /// <summary>
        /// Rebuilds the summary block at SummaryAnchor from the in-memory data. Missing data sets
        /// are first loaded from the document, checked by null here rather than by IsLoaded. Errors
        /// are swallowed, so a failed refresh leaves the previous summary in place.
        /// </summary>
        private void UpdateSummaryTable(Document doc)
        {
            var provider = DocumentScopeManager.GetProvider(doc);
            var lineItemsSvc = provider.GetRequiredService<LineItemsDataService>();
            var advancedPaymentSvc = provider.GetRequiredService<AdvancedPaymentDataService>();
            var additionalChargesSvc = provider.GetRequiredService<AdditionalChargesDataService>();
            var miscDataSvc = provider.GetRequiredService<MiscDataService>();
            try
            {
                if (lineItemsSvc.LineItems == null)
                    lineItemsSvc.LoadLineItemsData(doc);

                if (advancedPaymentSvc.AdvancedPaymentData == null)
                    advancedPaymentSvc.LoadAdvancedPaymentData(doc);

                if (additionalChargesSvc.AdditionalChargesData == null)
                    additionalChargesSvc.LoadAdditionalChargesData(doc);

                if (miscDataSvc.MiscData == null)
                    miscDataSvc.LoadMiscData(doc);

                WordContentControlHelper.FillSummaryBlock(doc, lineItemsSvc.LineItems, additionalChargesSvc.AdditionalChargesData,
                    advancedPaymentSvc.AdvancedPaymentData, miscDataSvc.MiscData, "SummaryAnchor");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Saves the invoice data into the active document and refreshes every block that depends
        /// on it. Company data is only read here.
        /// </summary>
        private void InvoiceData_OnRequestSave()
        {
            if (_wordApp.ActiveDocument == null)
                return;

            var doc = _wordApp.ActiveDocument;
            var provider = DocumentScopeManager.GetProvider(doc);
            var invoiceDataSvc = provider.GetRequiredService<InvoiceDataService>();
            var companyDataSvc = provider.GetRequiredService<CompanyDataService>();

            invoiceDataSvc.SaveInvoiceData(doc);

            WordContentControlHelper.FillContentControls(doc, invoiceDataSvc.InvoiceData);
            WordContentControlHelper.FillDetails(doc, companyDataSvc.CompanyData, invoiceDataSvc.InvoiceData, "detailsBlock");
            WordContentControlHelper.FillReferenceBlock(doc, invoiceDataSvc.InvoiceData, "ReferenceBlock");
            WordContentControlHelper.FillDeliveryDetails(doc, invoiceDataSvc.InvoiceData, "deliveryBlock");
            WordContentControlHelper.FillPaymentDetails(doc, companyDataSvc.CompanyData, invoiceDataSvc.InvoiceData, "PaymentDetails");
        }

        /// <summary>
        /// Hides the active window's invoice-data pane. A stale cached pane is dropped instead of
        /// hidden, and a missing one is simply ignored.
        /// </summary>
        private void InvoiceData_OnRequestCloseTaskPane()
        {
            if (_wordApp.ActiveDocument == null) 
                return;

            int winHwnd = _wordApp.ActiveWindow.Hwnd;
            Microsoft.Office.Core.CustomTaskPane? taskPane = null;

            if (_invoiceDataInputTaskPanes.ContainsKey(winHwnd))
            {
                taskPane = _invoiceDataInputTaskPanes[winHwnd];

                try
                {
                    var isVisible = taskPane.Visible;
                }
                catch
                {
                    _invoiceDataInputTaskPanes.Remove(winHwnd);
                    taskPane = null;
                }
            }

            if (taskPane != null)
            {
                taskPane.Visible = false;

            }
        }

        /// <summary>
        /// Hides the active window's line-item pane, using the same probe-and-drop logic as the
        /// invoice pane.
        /// </summary>
        private void LineItemData_OnRequestCloseTaskPane()
        {
            if (_wordApp.ActiveDocument == null)
                return;

            int winHwnd = _wordApp.ActiveWindow.Hwnd;
            Microsoft.Office.Core.CustomTaskPane? taskPane = null;

            if (_lineDataInputTaskPanes.ContainsKey(winHwnd))
            {
                taskPane = _lineDataInputTaskPanes[winHwnd];

                try
                {
                    var isVisible = taskPane.Visible; 
                }
                catch
                {
                    _lineDataInputTaskPanes.Remove(winHwnd);
                    taskPane = null;
                }
            }

            if (taskPane != null)
            {
                taskPane.Visible = false;

            }
        }

        /// <summary>
        /// Unlike the table-update handler, this uses the active document, not a document id.
        /// </summary>
        private void HostControl_OnRequestAddSubtotal(string targetPositionId)
        {
            var doc = _wordApp.ActiveDocument;
            if (doc != null)
            {
                InsertSubtotalRow(doc, targetPositionId);
            }
        }

        /// <summary>
        /// Unhooks the application and document events and deletes every cached task pane. It then
        /// disposes all per-document service scopes.
        /// </summary>
        public void Dispose()
        {
            if (_wordApp != null)
            {
                _wordApp.DocumentChangeEvent -= OnDocumentChanged;
                _wordApp.DocumentBeforeSaveEvent -= OnDocumentBeforeSave;
            }

            if (_activeDocWithEvents != null)
            {
                _activeDocWithEvents.ContentControlOnEnterEvent -= OnContentControlOnEnter;
                _activeDocWithEvents.Dispose();
            }

            DeleteTaskPanes(_lineDataInputTaskPanes);
            DeleteTaskPanes(_helpTaskPanes);
            DeleteTaskPanes(_invoiceDataInputTaskPanes);
            // Runs last, after the panes whose controls may still use those scopes have been
            // deleted.
            DocumentScopeManager.DisposeAll();
        }
    }
}
