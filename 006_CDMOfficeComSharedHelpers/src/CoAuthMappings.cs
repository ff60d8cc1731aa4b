/*
 * Reads the CoAuth mapping settings from a JSON file under the user's local application data
 * folder and turns them into a CoAuthConfig, giving null when the file is absent or cannot be
 * deserialized.
 */
using LANLALOR.CDM.Models;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace CDMOfficeComShared.Helpers
{
	public class CoAuthMappings
	{
		private readonly EventLogger log;
		private string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IAM Cloud", "CloudDriveMapper", "CoAuthMappings.json");
		public CoAuthMappings(EventLogger logger)
		{
			log = logger;
		}
		public CoAuthConfig LoadConfigMappings()
		{
			CoAuthConfig configMappings = null;
			// Only a missing file is logged; a file that fails to deserialize also yields null,
			// but without a log entry.
			if(!File.Exists(ConfigPath))
			{
				log.Entry(22222, EventLogEntryType.Warning, true, "No CoAuth config is found at " + ConfigPath);
				return null;
			}
			using (StreamReader sr = new StreamReader(ConfigPath))
			{
				string jData = sr.ReadToEnd();
				try
				{
					configMappings = JsonConvert.DeserializeObject<CoAuthConfig>(jData);
				}
				catch (Exception)
				{
					return null;
				}
			}
			return configMappings;
		}
	}
}
