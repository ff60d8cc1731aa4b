/*
 * Window code-behind that sets the injected view model as DataContext before InitializeComponent
 * loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI.View
{
    public partial class WindowAdditionalCharges : System.Windows.Window
    {
        public WindowAdditionalCharges(WindowAdditionalChargesViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
