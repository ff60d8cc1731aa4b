/*
 * Holds static, process-wide balloon tip state: a show flag, title, message, ToolTipIcon type and
 * a Uri link.
 */
namespace FENDAVIO {
    using System;
    using System.Windows.Forms;


    /// <summary>
    /// Balloon settings
    /// </summary>
    public class Balloon {
        public static bool show { get; set; }

        public static string title { get; set; }
        public static string message { get; set; }
        public static ToolTipIcon type { get; set; }
        public static Uri link { get; set; }

    }
}
