/*
 * Computes the paths of a bundled 7-Zip: Program_Files.zip beside the executable, its extraction
 * folder Program_Files, and 7z.exe in that folder's 7-Zip subfolder. Startup extracts the zip, and
 * PowerShell passes ExePath to scripts.
 */
using System;
using System.IO;

namespace Elvaro.Deployment.API.Library.Business
{
	public class Zip7
	{
		private const string ExeName = "7z.exe";

		private const string ProgramFilesFolderName = "Program_Files";

		private const string Zip7FolderName = "7-Zip";

		public string ProgramFilesDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProgramFilesFolderName);

		public string ProgramFilesZipName => $"{ProgramFilesFolderName}.zip";

		public string ProgramFilesZipPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProgramFilesZipName);

		public string Zip7Directory => Path.Combine(ProgramFilesDirectory, Zip7FolderName);

		public string ExePath => Path.Combine(Zip7Directory, ExeName);
	}
}
