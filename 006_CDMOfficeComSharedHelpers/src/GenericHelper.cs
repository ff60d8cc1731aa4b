using Microsoft.Win32;
using System;
using System.Linq;

namespace CDMOfficeComShared.Helpers
{
	public class GenericHelper
	{
		private readonly EventLogger log;
		public GenericHelper(EventLogger logger)
		{
			log = logger;
		}
		/// <summary>
		/// Joins the non-empty parts with single slashes after turning their backslashes into slashes
		/// and trimming their own slashes, e.g. ("a/", "/b\c", "", "d") gives "a/b/c/d".
		/// </summary>
		public string RemoteUrlGenerator(params string[] inputs)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (string input in inputs)
				if (!String.IsNullOrEmpty(input))
				{
					sb.Append(input.Replace('\\', '/').Trim('/'));
					sb.Append('/');
				}
			return sb.ToString().Trim('/');
		}
	}
}
