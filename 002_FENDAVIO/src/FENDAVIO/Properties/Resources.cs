using System.Drawing;
using System.Globalization;
using System.Resources;

namespace FENDAVIO.Properties
{
    /// <summary>
    /// The tray's icons and menu images (Resources.resx; blank placeholders). The icon frames
    /// _0 to _10 are read by name through ResourceManager.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("FENDAVIO.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static Icon ERROR => (Icon)ResourceManager.GetObject("ERROR", Culture);

        internal static Bitmap refresh => (Bitmap)ResourceManager.GetObject("refresh", Culture);

        internal static Bitmap _alert => (Bitmap)ResourceManager.GetObject("_alert", Culture);

        internal static Bitmap _drives => (Bitmap)ResourceManager.GetObject("_drives", Culture);

        internal static Bitmap _0drives => (Bitmap)ResourceManager.GetObject("_0drives", Culture);

        internal static Bitmap _manage => (Bitmap)ResourceManager.GetObject("_manage", Culture);

        internal static Bitmap _authenticate => (Bitmap)ResourceManager.GetObject("_authenticate", Culture);

        internal static Bitmap _update => (Bitmap)ResourceManager.GetObject("_update", Culture);

        internal static Bitmap _signOut => (Bitmap)ResourceManager.GetObject("_signOut", Culture);

        internal static Bitmap _about => (Bitmap)ResourceManager.GetObject("_about", Culture);

        internal static Bitmap _exit => (Bitmap)ResourceManager.GetObject("_exit", Culture);
    }
}
