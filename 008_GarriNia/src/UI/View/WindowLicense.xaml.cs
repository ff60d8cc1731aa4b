/*
 * Window code-behind that loads its XAML, then sets the passed view model as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI.View
{
    public partial class WindowLicense : System.Windows.Window
    {
        public WindowLicense(WindowLicenseViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }
    }
}
