/*
 * Dialog code-behind that asks whether to install or, with needToUpdate, whether to update, and
 * reports the choice through DialogResult and the public inst field.
 */
namespace FENDAVIO {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using FENDAVIO.Language;

    /// <summary>
    /// Interaction logic for Install.xaml
    /// </summary>
    public partial class Install : Window {

        public bool inst = false;

        /// <summary>
        /// Install constructor
        /// </summary>
        public Install() {
            // Only the parameterless constructor keeps the window above other windows.
            this.Topmost = true;
            InitializeComponent();
        }


        public Install(bool needToUpdate) {
            InitializeComponent();


            if (needToUpdate) {
                notInstall.Content = Resource.Update_R2;
                install.Content = Resource.Update_R1;
            }
        }


        private void BttnSave_Click(object sender, RoutedEventArgs e) {

            // IsChecked is a nullable bool, so an unset state counts as false.
            inst = install.IsChecked == true;
            DialogResult = inst;
        }


        private void motherGrid_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                // DragMove throws unless the left mouse button is down, and the empty catch
                // ignores that.
                this.DragMove();
            } catch {
            }
        }


        private void BttnCancel_Click(object sender, RoutedEventArgs e) {
            // Ends the whole process with exit code 1 instead of only closing the dialog.
            Environment.Exit(1);
        }
    }
}
