/*
 * Manages one script run identified by a fresh GUID. It downloads a zip into a PowerShell folder
 * beside the executable and extracts it into a folder named after the GUID, using the package
 * password. It then runs powershell.ps1 from that folder with fixed and request-supplied
 * parameters, and Flush deletes both the zip and the folder. Because every path derives from the
 * GUID, concurrent runs use separate files.
 */
using log4net;
using Elvaro.Deployment.API.Library.Core.Compression;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;

namespace Elvaro.Deployment.API.Library.Business
{
	public class PowerShell
	{
		private const string PowerShellFolderName = "PowerShell";

		private const string PowerShellScriptName = "powershell.ps1";

		private readonly string URL;

		private readonly Dictionary<string, string> AdditionalParameters;

		/// <summary>
		/// Each instance gets a new GUID. For example, GUID g gives PowerShell\g.zip and
		/// PowerShell\g\powershell.ps1 under the base directory.
		/// </summary>
		public readonly Guid UnicID;

		public string PowerShellDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PowerShellFolderName);

		public string CurrentPowerShellZipName => $"{UnicID}.zip";

		public string CurrentPowerShellDirectory => Path.Combine(PowerShellDirectory, UnicID.ToString());

		public string CurrentPowerShellZipPath => Path.Combine(PowerShellDirectory, CurrentPowerShellZipName);

		public string CurrentPowerShellScriptPath => Path.Combine(CurrentPowerShellDirectory, PowerShellScriptName);

		public PowerShell(string url, Dictionary<string, string> additionalParameters)
		{
			URL = url;
			AdditionalParameters = additionalParameters;
			UnicID = Guid.NewGuid();

			// The shared folder must exist before Download writes the zip into it.
			CreateDirectoryPowerShellFolderIsNotExits();
		}

		public void Download()
		{
			new PowerShellWebClient(address: URL, target: PowerShellDirectory, fileName: CurrentPowerShellZipName)
				.Download();
		}

		private void CreateDirectoryPowerShellFolderIsNotExits()
		{
			if (!Directory.Exists(PowerShellDirectory))
			{
				Directory.CreateDirectory(PowerShellDirectory);
			}
		}

		public void UnZip()
		{
			using (var compresser = new ZipFileCompresser(
				zipFilePath: CurrentPowerShellZipPath,
				encryption: Ionic.Zip.EncryptionAlgorithm.PkzipWeak,
				Password: ApplicationConfiguration.PackageZipPassword))
			{
				// Throw makes extraction fail instead of overwriting a file already present in the
				// GUID folder.
				compresser.ExtractAll(
					outputPath: CurrentPowerShellDirectory,
					action: Ionic.Zip.ExtractExistingFileAction.Throw);
			}
		}

		public void Invoke()
		{
			Console.WriteLine($"[Invoking] {UnicID}");

			using (var ps = System.Management.Automation.PowerShell.Create())
			{
				// The script text is added first, and the parameters that follow are bound to it
				// by name.
				ps.AddScript(System.IO.File.ReadAllText(CurrentPowerShellScriptPath));
				ps.AddParameter("CurrentPowerShellDirectory", CurrentPowerShellDirectory);
				ps.AddParameter("Zip7ExePath", new Zip7().ExePath);
				ps.AddParameter("ArtifactPassword", ApplicationConfiguration.ArtifactPassword);

				var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				if (AdditionalParameters != null)
				{
					log.Error("1-aa");
					foreach (KeyValuePair<string, string> item in AdditionalParameters)
					{
						log.Error("1-bb");
						// Each request key-value pair becomes one named string parameter.
						ps.AddParameter(item.Key, item.Value);
						log.Error("1-cc");
					}
					log.Error("1-dd");
				}

				// Non-terminating script errors do not throw here. They collect in the error
				// stream that is checked next.
				ps.Invoke();

				if (ps.Streams.Error.Any())
				{
					log.Error("2-aa");
					// The message holds all error messages, then a separator, then all stack
					// traces, so the thrown exception carries every error.
					string errorMessages = string.Join(", ", ps.Streams.Error.Select(s => s.Exception.Message));
					errorMessages = errorMessages + "*************************";
					errorMessages = errorMessages + string.Join(", ", ps.Streams.Error.Select(s => s.Exception.StackTrace));
					log.Error(errorMessages);

					throw new InvalidOperationException(errorMessages);
				}
				log.Error("3-aa");
			}
		}

		public void Flush()
		{
			var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			log.Error("aa");

			// Each item is checked before deletion, so Flush still works after a failed download
			// or extraction has left it missing.
			if (Directory.Exists(CurrentPowerShellDirectory))
			{
				Directory.Delete(CurrentPowerShellDirectory, recursive: true);
			}

			log.Error("bb");

			if (File.Exists(CurrentPowerShellZipPath))
			{
				File.Delete(CurrentPowerShellZipPath);
			}

			log.Error("cc");
		}
	}
}
