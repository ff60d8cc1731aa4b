using System.Windows.Controls;

namespace GarriNia.UI.View
{
    /// <summary>
    /// WPF form of the task pane; its host control sets the view model as DataContext.
    /// </summary>
    public partial class InvoiceDataInputControl : UserControl
    {
        public InvoiceDataInputControl()
        {
            InitializeComponent();
        }
    }
}
