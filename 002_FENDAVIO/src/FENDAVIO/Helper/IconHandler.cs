/*
 * Writes three icons embedded in the assembly to the configured icon directory so they can be used
 * by file path. The three path fields are computed once from GeneralSettings.iconPath when the
 * class is first used. WriteCustomIconsFromResource creates the directory if needed and copies
 * each icon through AssemblyToDisk only when its file is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FENDAVIO.Helper
{
    using Models = LANLALOR.CDM.Models;

    public class IconHandler
    {
        //Logger
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);

        public static string teamsIconPath = Models.GeneralSettings.iconPath + @"\teams.ico";
        public static string spoIconPath = Models.GeneralSettings.iconPath + @"\spo.ico";
        public static string lanlalorIconPath = Models.GeneralSettings.iconPath + @"\lanlalor.ico";

        public static void WriteCustomIconsFromResource()
        {
            // Ensure directory exists
            if (!Directory.Exists(Models.GeneralSettings.iconPath))
            {
                // A failure to create the directory is only logged as a warning; the icon writes
                // below still run.
                try
                {
                    DirectoryInfo di = Directory.CreateDirectory(Models.GeneralSettings.iconPath);
                    di.Refresh();
                }
                catch (Exception ex)
                {
                    log.Entry((int)Logger.LogEventID.ICONPATHNOTCREATED, EventLogEntryType.Warning, false, "Unable to create directory " + Models.GeneralSettings.iconPath + " with exception " + ex.Message);
                }

            }
            // Existing files are never overwritten here, so an icon already on disk stays as it is
            // even if the embedded resource differs.
            if (!File.Exists(teamsIconPath))
            {
                log.Entry((int)Logger.LogEventID.IconHandler, EventLogEntryType.Information, true, ": teams");
                AssemblyToDisk("FENDAVIO.images.teamsicon128.ico", teamsIconPath);
            }
            if (!File.Exists(spoIconPath))
            {
                log.Entry((int)Logger.LogEventID.IconHandler, EventLogEntryType.Information, true, ": spo");
                AssemblyToDisk("FENDAVIO.images.spoicon128.ico", spoIconPath);
            }
            if (!File.Exists(lanlalorIconPath))
            {
                log.Entry((int)Logger.LogEventID.IconHandler, EventLogEntryType.Information, true, ": lanlalor");
                AssemblyToDisk("FENDAVIO.images.iacicon128.ico", lanlalorIconPath);
            }
        }

        /// <summary>
        /// Manifest resource names are the default namespace plus the folder and file name, joined
        /// by dots. GetManifestResourceStream returns null for a name it does not know. File.Create
        /// replaces any file already at filePath.
        /// </summary>
        private static void AssemblyToDisk(string assemblyItem, string filePath)
        {
            Stream resFilestream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyItem);
            BinaryWriter writer = new BinaryWriter(File.Create(filePath));
            resFilestream.Seek(0, SeekOrigin.Begin);
            resFilestream.CopyTo(writer.BaseStream);
            writer.Close();
        }
    }
}
