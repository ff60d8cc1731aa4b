/*
 * Reads and edits per-user registry data for CoAuth: logging settings and the signed-in user name
 * under a CoAuthSettings key, the identity Office last switched to, and Office's recent-file
 * lists. CompareOfficeUserNameWithCDM combines GetCDMUser and GetOfficeEmail to decide whether
 * CoAuth may go ahead. RemoveFromMRU runs RegistryMRURemoval once for the 64-bit registry view and
 * once for the 32-bit view. Every method except GetLogDetails and GetCDMUser writes through Log,
 * so SetLogger must be called before them; GetLogDetails can supply the settings needed to build
 * that logger.
 */
using LANLALOR.CDM.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CDMOfficeComShared.Helpers
{
	public class CoAuthRegistry
	{
		private EventLogger Log;
		private const int LocationStart = 1670;
		public CoAuthRegistry()
		{
		}
		/// <summary>
		/// Called after construction, since the constructor leaves Log unset.
		/// </summary>
		public void SetLogger(EventLogger log) { Log = log; }
		public void RemoveFromMRU(string originalDoc, OfficeDetails application)
		{
			try
			{
				Log.Entry(22222, EventLogEntryType.Information, true, String.Format("Remoing the most recent history for {0} within {1}", originalDoc, application.AppName));
				// Both registry views are cleaned, so a matching entry is removed whichever view
				// Office stored it in.
				using (var _baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
					RegistryMRURemoval(_baseKey, application, originalDoc);
				using (var _baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
					RegistryMRURemoval(_baseKey, application, originalDoc);
			}
			catch (Exception) {
				Log.Entry(22222, EventLogEntryType.Warning, true, String.Format("Error occurred attempting to access registry to remove MRU for {0} within {1}", originalDoc, application.AppName));
			}
		}
		/// <summary>
		/// Returns true only when both names are found and match ignoring case; a missing Office
		/// identity, a mismatch or any exception gives false.
		/// </summary>
		public bool CompareOfficeUserNameWithCDM(OfficeDetails officeDetails)
		{
			try
			{
				string CDMUsername = GetCDMUser();
				if (String.IsNullOrEmpty(CDMUsername))
					Log.Entry(22222, EventLogEntryType.Warning, true, String.Format("Unable to get user logged into CDM"));
				// The 64-bit view is searched first; the 32-bit view is tried only when that finds
				// no name.
				using var _baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
				string OfficeDisplayName = GetOfficeEmail(officeDetails, _baseKey);
				if (String.IsNullOrEmpty(OfficeDisplayName))
				{
					using var _baseKey32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
					OfficeDisplayName = GetOfficeEmail(officeDetails, _baseKey32);
				}
				if (String.IsNullOrEmpty(OfficeDisplayName))
				{
					Log.Entry(22222, EventLogEntryType.Warning, true, String.Format("Unable to get user logged into {0}", officeDetails.AppName));
					return false;
				}
				// If GetCDMUser returned null, this call throws and the catch returns false, so a
				// missing CDM user never passes.
				if (CDMUsername.Equals(OfficeDisplayName, StringComparison.OrdinalIgnoreCase))
				{
					Log.Entry(22222, EventLogEntryType.Warning, true, String.Format("Users match so CoAuth can proceed"));
					return true;
				}
				else
					Log.Entry(22222, EventLogEntryType.Warning, true, String.Format("CoAuth cannot proceed because CDM User: '{0}' does not match the user signed into {1}: '{2}'", CDMUsername, officeDetails.AppName, OfficeDisplayName));
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}
		/// <summary>
		/// Finds the profile Office switched to last, then reads its EmailAddress under Identities,
		/// falling back to UserDisplayName under ServicesManagerCache; returns null when no profile
		/// key or LastSwitchedTime value exists.
		/// </summary>
		private string GetOfficeEmail(OfficeDetails officeDetails, RegistryKey baseKey)
		{
			SortedDictionary<string, string> sortedProfiles = new SortedDictionary<string, string>();
			const string _profilesRegistryKeyName = @"SOFTWARE\Microsoft\Office\{0}\Common\Identity\Profiles";
			using RegistryKey _rkProfiles = baseKey.OpenSubKey(String.Format(_profilesRegistryKeyName, officeDetails.Version));
			if (_rkProfiles == null)
				return null;
			foreach (string subKeyName in _rkProfiles.GetSubKeyNames())
			{
				using RegistryKey profile = _rkProfiles?.OpenSubKey(subKeyName);
				string lastSwitched = (string)profile?.GetValue("LastSwitchedTime");
				if (lastSwitched != null)
				{
					// Removing first lets a later profile with the same LastSwitchedTime replace
					// the earlier one instead of making Add throw.
					sortedProfiles.Remove(lastSwitched);
					sortedProfiles.Add(lastSwitched, subKeyName);
				}
			}
			if (!sortedProfiles.Any()) {
				return null;
			}
			// The profile with the greatest LastSwitchedTime string wins: with "100" for A and
			// "200" for B, B is chosen. Keys compare as strings, not numbers.
			string lastProfileGUID = sortedProfiles.LastOrDefault().Value;

			const string _identitiesRegistryKeyName = @"SOFTWARE\Microsoft\Office\{0}\Common\Identity\Identities";
			using RegistryKey identities = baseKey.OpenSubKey(String.Format(_identitiesRegistryKeyName, officeDetails.Version));
			using RegistryKey identity = identities?.OpenSubKey(lastProfileGUID);
			string identityEmailAddress = (string)identity?.GetValue("EmailAddress");
			if (String.IsNullOrEmpty(identityEmailAddress))
			{
				const string servicesManageRegistryKeyName = @"SOFTWARE\Microsoft\Office\{0}\Common\ServicesManagerCache\Identities\{1}";
				using RegistryKey rkIDs2 = baseKey.OpenSubKey(String.Format(servicesManageRegistryKeyName, officeDetails.Version, lastProfileGUID));
				var idsubkeys = rkIDs2?.GetSubKeyNames();
				// The fallback subkey is the first whose name contains the profile name's text
				// before its first underscore, e.g. "abc" for "abc_def".
				string resultsubkey = idsubkeys?.FirstOrDefault(x => x?.Contains(lastProfileGUID.Split('_')[0]) ?? false);
				if (resultsubkey != null)
					using (RegistryKey rkID = rkIDs2.OpenSubKey(resultsubkey))
						identityEmailAddress = (string)rkID?.GetValue("UserDisplayName");
			}


			if(!String.IsNullOrEmpty(identityEmailAddress))
				Log.Entry(22222, EventLogEntryType.Information, true, String.Format("The user logged into {0} is {1}", officeDetails.AppName, identityEmailAddress));
			return identityEmailAddress;
		}
		public LogDetails GetLogDetails()
		{
			RegistryKey hkcu;
			// On a 64-bit OS the default view follows the process's bitness; on a 32-bit OS only
			// the 32-bit view exists.
			if (Environment.Is64BitOperatingSystem)
				hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
			else
				hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

			string writeLogToFile, verboseSetting, writetoeventlog;
			using (hkcu)
			using (RegistryKey settings = hkcu.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper\CoAuthSettings"))
			{
				writeLogToFile = (string)settings?.GetValue("WriteLogToFile");
				verboseSetting = (string)settings?.GetValue("Verbose");
				writetoeventlog = (string)settings?.GetValue("WriteToEventLog");
			}

			// A missing or unparsable value leaves the flag false; writeLogToFile is passed on as
			// read, possibly null.
			Boolean.TryParse(verboseSetting, out bool verbose);
			Boolean.TryParse(writetoeventlog, out bool writeToEventLog);

			return new LogDetails(writeLogToFile, verbose, writeToEventLog);
		}
		/// <summary>
		/// Returns null when the CoAuthSettings key or its LoggedInUser value is absent.
		/// </summary>
		public string GetCDMUser()
		{
			RegistryKey hkcu;
			if (Environment.Is64BitOperatingSystem)
				hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
			else
				hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
			
			using (hkcu)
			using (RegistryKey settings = hkcu.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper\CoAuthSettings"))
				return (string)settings?.GetValue("LoggedInUser");
		}
		/// <summary>
		/// Opens Office's per-user recent-file list for the given version and application writable,
		/// and deletes each value whose data ends with the document name.
		/// </summary>
		private void RegistryMRURemoval(RegistryKey baseKey, OfficeDetails application, string originaldoc)
		{
			using var MRULocation = baseKey.OpenSubKey(String.Format("SOFTWARE\\Microsoft\\Office\\{0}\\{1}\\User MRU", application.Version, application.AppName), true);
			if (MRULocation == null)
				return;
			string[] userSubKeys = MRULocation.GetSubKeyNames();
			if (userSubKeys == null || userSubKeys.Count() == 0)
			{
				Log.Entry(22222, EventLogEntryType.Information, true, String.Format("There are no users to remove MRU from for {0}", application.AppName));
				return;
			}
			foreach (var userId in userSubKeys)
			{
				try
				{
					// Each user has its own try, so a failure on one user's list does not stop the
					// others.
					using var fileMRU = MRULocation.OpenSubKey(userId + "\\File MRU", true);
					if (fileMRU == null)
					{
						Log.Entry(22222, EventLogEntryType.Information, true, String.Format("MRU location for {0} was not found", application.AppName));
						continue;
					}
					string[] filemrufileNames = fileMRU.GetValueNames();
					if (filemrufileNames == null || filemrufileNames.Count() == 0)
					{
						Log.Entry(22222, EventLogEntryType.Information, true, String.Format("There are no files in MRU for {0}", application.AppName));
						continue;
					}
					foreach (var filemruname in filemrufileNames)
					{
						try
						{
							// The match ignores case, so "C:\Docs\Report.DOCX" is removed for
							// originaldoc "report.docx"; a value that is not a string throws here
							// and only that value is skipped.
							if (((string)fileMRU.GetValue(filemruname)).EndsWith(originaldoc, StringComparison.InvariantCultureIgnoreCase))
							{
								Log.Entry(22222, EventLogEntryType.Information, true, String.Format("Removing MRU file {0} from {1}", originaldoc, application.AppName));
								fileMRU.DeleteValue(filemruname);
							}
						}
						catch (Exception)
						{
							Log.Entry(22222, EventLogEntryType.Information, true, String.Format("Error occurred whilst looping the MRU files for the user {0} within {1}", userId, application.AppName));
						}
					}
				}
				catch (Exception)
				{
					Log.Entry(22222, EventLogEntryType.Information, true, String.Format("Error occurred whilst looping the users for the MRU within {0}", application.AppName));
				}
			}
		}
	}
}
