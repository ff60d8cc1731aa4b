/*
 * Wraps a WPF input view in a COM-visible WinForms UserControl and binds it to a per-document
 * GeneralDataInputViewModel. The constructor builds the WPF control once. InitializeWpf must then
 * be called with a document id, and may be called again to switch documents, replacing the view
 * model each time. Save and close requests from the view model are re-raised as this control's
 * events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Extensions.DependencyInjection;
using GarriNia.UI.ViewModel;
using GarriNia.UI.View;

namespace GarriNia.UI
{
    /// <summary>
    /// Task Pane control for the General Data Input.
    /// </summary>
    [ComVisible(true)]
    [Guid("2B93C335-E16E-42F4-AEB4-6786AB09EB3C")]
    [ProgId("GarriNia.UI.GeneralDataInputTaskPane")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IGeneralDataInputTaskPaneControl))]
    public class GeneralDataInputTaskPaneControl : UserControl, IGeneralDataInputTaskPaneControl
    {
        /// <summary>
        /// Null before InitializeWpf succeeds, and after any call to it that fails.
        /// </summary>
        private GeneralDataInputViewModel? _viewModel;
        /// <summary>
        /// Null if the constructor failed. InitializeWpf then still builds the view model but binds
        /// it to nothing.
        /// </summary>
        private GeneralDataInputControl? _wpfControl;
        
        public event Action? OnRequestSave;
        public event Action? OnRequestCloseTaskPane;
        
        public string? DocumentID { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralDataInputTaskPaneControl"/> class.
        /// </summary>
        public GeneralDataInputTaskPaneControl()
        {
            try
            {
                _wpfControl = new GeneralDataInputControl();
                var host = new ElementHost
                {
                    Dock = DockStyle.Fill,
                    Child = _wpfControl
                };
            
                Controls.Add(host);
            }
            catch (Exception e)
            {
                // The exception is shown rather than thrown, so the pane still exists, only empty.
                System.Windows.Forms.MessageBox.Show(e.Message, "WPF-Error");
            }
        }

        public void InitializeWpf(string documentId)
        {
            try
            {
                // The old model is disposed and unbound before the new one is built, so at most
                // one model drives the view.
                _viewModel?.Dispose();
                _viewModel = null;
                if (_wpfControl != null)
                {
                    _wpfControl.DataContext = null;
                }
                // Set before the service lookup, so after a failed call it already holds the new
                // id while no view model exists.
                DocumentID = documentId;
            
                // GetRequiredService throws when the document's provider has no
                // InvoiceDataService, and the catch below reports it.
                var dataService = DocumentScopeManager.GetProviderByDocumentId(documentId).GetRequiredService<InvoiceDataService>();
                _viewModel = new GeneralDataInputViewModel(documentId, dataService);
            
                // The lambdas read the events when raised, so handlers added after this call are
                // reached too.
                _viewModel.RequestSave += () => OnRequestSave?.Invoke();
                _viewModel.OnRequestCloseTaskPane += () => OnRequestCloseTaskPane?.Invoke();   
            
                if (_wpfControl != null)
                {
                    _wpfControl.DataContext = _viewModel;
                }

            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "WPF-Data-Error");
            }
        }
        
        /// <summary>
        /// Only the view model needs explicit disposal here; base.Dispose disposes the hosted child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _viewModel?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
