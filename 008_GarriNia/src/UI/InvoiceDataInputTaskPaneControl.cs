/*
 * A COM-visible WinForms host for the WPF line-item input view, bound per document to an
 * InvoiceDataInputViewModel that uses that document's LineItemsDataService. InitializeWpf must run
 * before PrepareNewItem or LoadItemForEdit do anything, and calling it again replaces the view
 * model. The view model's table-update, subtotal and close requests surface as this control's
 * events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Extensions.DependencyInjection;
using GarriNia.UI.View;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI
{
    [ComVisible(true)]
    [Guid("9DA4E5C8-DD21-46D8-AECC-F25866DC59CF")]
    [ProgId("GarriNia.UI.InvoiceDataInputTaskPane")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IInvoiceDataInputTaskPaneControl))]
    public class InvoiceDataInputTaskPaneControl : UserControl, IInvoiceDataInputTaskPaneControl
    {
        private InvoiceDataInputViewModel? _viewModel;
        private InvoiceDataInputControl? _wpfControl;
        
        public string? DocumentID { get; private set; }
        public InvoiceDataInputTaskPaneControl()
        {
            try
            {
                _wpfControl = new InvoiceDataInputControl();
                var host = new ElementHost
                {
                    Dock = DockStyle.Fill,
                    Child = _wpfControl,
                };
                Controls.Add(host);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "WPF-Error");
            }
        }

        /// <summary>
        /// Carries the document id, the item and the isEdit flag, all passed through unchanged from
        /// the view model.
        /// </summary>
        public event Action<string, InvoiceLineItem, bool>? OnRequestWordUpdate;
        public event Action<string>? OnRequestAddSubtotal;
        public event Action? OnRequestCloseWindow;
        public void InitializeWpf(string documentId)
        {
            try
            {
                // The old model is disposed and unbound first, so the previous document's model
                // stops driving the view.
                _viewModel?.Dispose();
                _viewModel = null;
                if (_wpfControl != null)
                {
                    _wpfControl.DataContext = null;
                }
                // Assigned before the lookup, so it names the new document even if the lookup
                // throws.
                DocumentID = documentId;
            
                // Throws if the provider has no LineItemsDataService. The catch shows the error,
                // and _viewModel stays null.
                var dataService = DocumentScopeManager.GetProviderByDocumentId(documentId).GetRequiredService<LineItemsDataService>();
                _viewModel = new InvoiceDataInputViewModel(documentId, dataService);
            
                // The forwarders read the events when raised, so later subscribers are included.
                _viewModel.RequestWordTableUpdate += (docId, item, isEdit) => OnRequestWordUpdate?.Invoke(docId, item, isEdit);
                _viewModel.RequestAddSubtotal += (id) => OnRequestAddSubtotal?.Invoke(id);
                _viewModel.RequestCloseWindow += () => OnRequestCloseWindow?.Invoke();
            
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
        /// Does nothing while _viewModel is null, that is, before a successful InitializeWpf.
        /// </summary>
        public void PrepareNewItem()
        {
            _viewModel?.PrepareNewItem();
        }

        /// <summary>
        /// Same null guard; the id is passed through unchecked.
        /// </summary>
        public void LoadItemForEdit(string id)
        {
            _viewModel?.LoadItemForEdit(id);
        }
        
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
