using System;
using System.Windows;
using System.Windows.Controls;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI.View
{
    public partial class WindowCompanyData : System.Windows.Window
    {
        public WindowCompanyData(WindowCompanyDataViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Bringing the expander into view right away would use the collapsed size; ContextIdle
        /// waits until layout of the new content is done.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is not Expander expander) return;

            // Begin Dispatcher to wait until all items are loaded.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
            {
                // Scrollt das ScrollViewer automatisch so, dass die obere Ecke des Expanders sichtbar ist.
                expander.BringIntoView();
            }));
        }
    }
}
