using System.IO;
using System.Reflection;

namespace FENDAVIO.Extensions
{
    /// <summary>
    /// The program's own assembly attributes and file.
    /// </summary>
    public static class AssemblyAccessor
    {
        private static readonly Assembly assembly = typeof(AssemblyAccessor).Assembly;

        /// <summary>
        /// Falls back to the file name when the assembly has no title.
        /// </summary>
        public static string AssemblyTitle
        {
            get
            {
                string title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
                return string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(assembly.Location) : title;
            }
        }

        public static string AssemblyProduct => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";

        public static string AssemblyVersion => assembly.GetName().Version.ToString();

        /// <summary>
        /// Full path of the running program file.
        /// </summary>
        public static string AssemblyLocation => assembly.Location;

        /// <summary>
        /// File name of the running program, e.g. FENDAVIO.exe.
        /// </summary>
        public static string AssemblyName => Path.GetFileName(assembly.Location);
    }
}
