/*
 * Window code-behind that loads its XAML first, then sets the injected view model as DataContext
 * for binding.
 */
using System.Windows;
using System.Windows.Controls;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI.View
{
    public partial class WindowAdvancedPayment : System.Windows.Window
    {
        public WindowAdvancedPayment(WindowAdvancedPaymentViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
