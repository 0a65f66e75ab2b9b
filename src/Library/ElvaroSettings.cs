/*
 * Looks up a value by key in ELVAROSettings.xml, loading the file again on every call.
 */
using System;
using System.IO;
using System.Xml;

namespace Elvaro.Deployment.API.Library
{
	public static class ElvaroSettings
	{
		public static string GetSetting(string key)
		{
			var binFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");

			// Uses the base directory itself when it has no bin subfolder.
			if (!Directory.Exists(binFolderPath))
			{
				binFolderPath = AppDomain.CurrentDomain.BaseDirectory;
			}

			var settingsFile = Path.Combine(binFolderPath, "ELVAROSettings.xml");

			var xmlDocument = new XmlDocument();

			xmlDocument.Load(settingsFile);

			var xmlNodes = xmlDocument.GetElementsByTagName("add");
			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				foreach (XmlNode node in xmlNodes)
				{
					// Scans the add elements in document order and returns the first whose key
					// matches, ignoring case. If nothing matches, it returns null.
					if (node.Attributes["key"].Value.Equals(key, StringComparison.InvariantCultureIgnoreCase))
					{
						return node.Attributes["value"].Value;
					}
				}
			}

			return null;
		}

	}
}
