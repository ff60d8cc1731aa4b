/*
 * Shows the WPF help view inside a COM-visible WinForms UserControl, with no data binding or
 * events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

namespace GarriNia.UI
{
    [ComVisible(true)]
    [Guid("52E1D74E-A1CD-4FC5-B1B1-52B32430D3EE")]
    [ProgId("GarriNia.UI.HelpTaskPane")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IHelpTaskPaneControl))]
    public class HelpTaskPaneControl : UserControl, IHelpTaskPaneControl
    {
        public HelpTaskPaneControl()
        {
            try
            {
                var wpfHelp = new View.UserControlHelp();
                var host = new ElementHost
                {
                    Dock = DockStyle.Fill,
                    Child = wpfHelp
                };
            
                Controls.Add(host);
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the caller still gets a blank control instead
                // of a failed construction.
                System.Windows.Forms.MessageBox.Show(e.Message, "WPF Error");
            }
        }
    }
}
