using LANLALOR.CDM.Models;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Media.Animation;
using System.Windows.Interop;
using static FENDAVIO.MinimiseToTray;
using System.Windows.Threading;
using FENDAVIO.Helper;

namespace FENDAVIO
{
    public partial class AuthenticateADAL : Window
    {
        /// <summary>
        /// Set while a dialog instance is open and cleared in OnClosed, so only one sign-in window
        /// is active at a time.
        /// </summary>
        public static bool isFirst;
        static Window? firstWindow;
        static bool validUsername;

        public AuthenticateADAL()
        {
            // A dialog is already open, so focus goes back to it and this new instance closes
            // itself.
            if (isFirst)
            {
                firstWindow.Focusable = true;
                this.Close();
            }

            isFirst = true;
            firstWindow = this;
            this.InitializeComponent();
            this.TbUsername.Focus();
        }

        public string Username
        {
            get { return this.TbUsername.Text; }
        }

        private void BttnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            ContextMenus.IsAuthenticateLoaded = false;
            this.Close();
        }

        private void BttnSave_Click(object sender, RoutedEventArgs e)
        {
#pragma warning disable CS8604 // Possible null reference argument for parameter 'username' in 'string? CDMAuthHandler.DomainOverrideUsername(string? username)'.
            // The typed name is adjusted for domain rules before it is stored and cached, so the
            // cache holds the adjusted form.
            UserDetails.Username = CDMAuthHandler.DomainOverrideUsername(this.Username);
#pragma warning restore CS8604 // Possible null reference argument for parameter 'username' in 'string? CDMAuthHandler.DomainOverrideUsername(string? username)'.
            CDMAuthHandler.SetLogonToCache(UserDetails.Username);

            // In a modal dialog, setting DialogResult also closes the window, so no explicit Close
            // is needed here.
            this.DialogResult = true;
            ContextMenus.IsAuthenticateLoaded = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clearing the flag lets the next dialog open normally.
            isFirst = false;
        }

        private void motherGrid_MouseDown(object sender, MouseButtonEventArgs e) // Makes it draggable
        {
            // DragMove throws unless the left button is down, so other clicks are ignored.
            try { DragMove(); } catch { }
        }

        private void TbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(TbUsername.Text)) { validUsername = true; }
            else { validUsername = false; }

            // Save stays disabled while the username box is empty.
            BttnSave.IsEnabled = validUsername;
        }

        private void chbSave_Checked(object sender, RoutedEventArgs e)
        {

        }
    }

}
