using System;

namespace LANLALOR.CDM.Models
{
    /// <summary>
    /// Values are single bits so options can be OR-combined, e.g. AllowManual | AllowOneDrive = 10;
    /// any new option needs an unused power of two.
    /// </summary>
    [Flags]
    public enum CustomDriveOptions
    {
        /// <summary>
        /// Zero means no option is granted; test flags against a mask, since HasFlag(None) always
        /// returns true.
        /// </summary>
        None = 0,

        // Only allow users to create converged drives and exisiting connected drives
        AllowConverged = 1,

        // Users can choose to manual add libraries
        AllowManual = 2,

        // Display all site and groups so that users can choose which converge drives to create
        AllowSelection = 4,

        // Allow users to create OneDrives
        AllowOneDrive = 8,

        // Allow users to attempt to create the Doc lib based on known naming convention standards with a manual drive.
        AllowManualWithoutDocLib = 16
    }
}
