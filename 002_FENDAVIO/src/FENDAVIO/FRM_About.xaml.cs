using System.Windows;
using FENDAVIO.Extensions;
using FENDAVIO.Language;

namespace FENDAVIO
{
    /// <summary>
    /// About box: the product name and the program's version. Opened modal from a stop balloon
    /// and modeless from the tray menu.
    /// </summary>
    public partial class FRM_About : Window
    {
        public FRM_About()
        {
            InitializeComponent();
            Title = Resource.Menue_About;
            productName.Text = Resource.About_ProductName;
            version.Text = AssemblyAccessor.AssemblyVersion;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
