/*
 * Window code-behind that loads its XAML, then sets the injected view model as DataContext for
 * binding.
 */
using System.Windows;
using System.Windows.Controls;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI.View
{
    public partial class WindowMiscData : System.Windows.Window
    {
        public WindowMiscData(WindowMiscDataViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
