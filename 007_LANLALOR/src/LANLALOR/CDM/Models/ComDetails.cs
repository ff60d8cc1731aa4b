/*
 * Holds plain records about installed components: COM registration, logging options, assembly
 * identity, per-app COM choices and an Office binary's version. Only OfficeDetails does work of
 * its own, reading the file version of the path it is given when constructed. The rest just store
 * their constructor arguments.
 */
using System;
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{
    public class ComDetails
    {
        public AppName AppName { get; set; }
        public string ComGuid { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public List<string> Binaries { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public Version Version { get; set; }

        public ComDetails(AppName appName, string comGuid, string assemblyName, string className, List<string> binaries)
        {
            this.AppName = appName;
            ComGuid = comGuid;
            AssemblyName = assemblyName;
            ClassName = className;
            // The caller's list is kept by reference, so later changes to that list show here.
            Binaries = binaries;
        }
    }

    public class LogDetails
    {
        public string WriteLogToFile { get; set; }
        public bool VerboseSetting { get; set; }
        public bool WriteToEventLog { get; set; }

        public LogDetails(string writeLogToFile, bool verboseSetting, bool writeToEventLog)
        {
            WriteLogToFile = writeLogToFile;
            VerboseSetting = verboseSetting;
            WriteToEventLog = writeToEventLog;
        }
    }

    public class AssemblyDetails
    {
        public Version Version { get; set; }
        public string AssemblyLocation { get; set; }
        public string AssemblyPublicToken { get; set; }
        public AssemblyDetails(Version version, string assemblyLocation, string assemblyPublicToken)
        {
            Version = version;
            AssemblyLocation = assemblyLocation;
            AssemblyPublicToken = assemblyPublicToken;
        }
    }


    public class OfficeAppsComDetail
    {
        public AppName AppName { get; set; }
        public ComDetails ComDetail { get; set; }
        public bool Is64 { get; set; }
        public bool UseWithCoAuth { get; set; }
        public OfficeAppsComDetail(AppName app, ComDetails comDetail, bool is64, bool useWithCoAuth)
        {
            this.AppName = app;
            ComDetail = comDetail;
            Is64 = is64;
            UseWithCoAuth = useWithCoAuth;
        }

    }

    public class OfficeDetails
    {
        public string Path { get; set; }


        public AppName AppName { get; set; }


        public string Version { get; set; }


        public string Build { get; set; }

        public OfficeDetails(string path, AppName appName)
        {
            Path = path;

            this.AppName = appName;

            // Reads the version resource of the file at path; a missing file makes the constructor
            // throw.
            var fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);

            // FileVersion must be a numeric string of two to four parts, or Version's constructor
            // throws. A file with no version resource gives null here, which also throws.
            Version ver = new Version(fvi.FileVersion);

            // Example: FileVersion 16.0.14326.20404 gives Version "16.0" and Build "14326.20404".
            // A two-part "16.0" gives Build "-1.-1", because absent parts read as -1.
            Version = string.Format("{0}.{1}", ver.Major, ver.Minor);
            Build = string.Format("{0}.{1}", ver.Build, ver.Revision);


        }
    }


}
