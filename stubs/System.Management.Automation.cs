// Stand-in for System.Management.Automation (Windows PowerShell), which is not on this machine: only the members
// src/ calls. Invoke hands the script on to PowerShell 7 (pwsh) with every added parameter; each line the script
// writes to standard error becomes an error record.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace System.Management.Automation
{
	public class PowerShell : IDisposable
	{
		private readonly List<string> Arguments = new List<string>();

		private string Script;

		public PSDataStreams Streams { get; } = new PSDataStreams();

		public static PowerShell Create()
		{
			return new PowerShell();
		}

		public void AddScript(string script)
		{
			Script = script;
		}

		public void AddParameter(string name, object value)
		{
			Arguments.Add($"-{name} {Quote($"{value}")}");
		}

		public void Invoke()
		{
			var scriptPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.ps1");
			File.WriteAllText(scriptPath, Script);

			var startInfo = new ProcessStartInfo("pwsh", $"-NoProfile -NonInteractive -File {Quote(scriptPath)} {string.Join(" ", Arguments)}")
			{
				UseShellExecute = false,
				RedirectStandardError = true
			};
			startInfo.EnvironmentVariables["NO_COLOR"] = "1";

			try
			{
				using (var process = Process.Start(startInfo))
				{
					string line;
					while ((line = process.StandardError.ReadLine()) != null)
					{
						Streams.Error.Add(new ErrorRecord(new Exception(line)));
					}

					process.WaitForExit();
				}
			}
			finally
			{
				File.Delete(scriptPath);
			}
		}

		public void Dispose()
		{
		}

		private static string Quote(string value)
		{
			return $"\"{value.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"";
		}
	}

	public class PSDataStreams
	{
		public List<ErrorRecord> Error { get; } = new List<ErrorRecord>();
	}

	public class ErrorRecord
	{
		public ErrorRecord(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
	}
}
