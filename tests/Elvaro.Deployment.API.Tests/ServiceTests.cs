/*
 * Tests the deployment service end to end over HTTP. xUnit builds a fresh instance for each test,
 * so the constructor wipes Program_Files, starts the service through Startup and opens a local
 * listener that plays the package host, and Dispose closes both. ServePackage answers one download
 * with a password-protected zip holding a script, and Deploy posts a deployment command with a
 * bearer credential. Each test then checks the status and what the script, the files or the log
 * show.
 */
using Elvaro.Deployment.API.Library;
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Elvaro.Deployment.API.Tests
{
	public class ServiceTests : IDisposable
	{
		private readonly string ProgramFilesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program_Files");

		private readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(ElvaroSettings.GetSetting("PublishAddress")) };

		private readonly Startup Startup = new Startup();

		/// <summary>
		/// Three prefixes, so that a request to another host or port than the package URL still
		/// reaches a listener. A fetch there would complete the download task that the refusal test
		/// watches.
		/// </summary>
		private readonly HttpListener PackageServer = new HttpListener { Prefixes = { "http://localhost:9001/", "http://127.0.0.1:9001/", "http://localhost:9002/" } };

		private const string Credential = "sample-credential";

		private const string PackageUrl = "http://localhost:9001/package.zip";

		public ServiceTests()
		{
			// Deleting first means the 7z.exe that the start test finds was unpacked by this Start
			// call, not left over from an earlier run.
			if (Directory.Exists(ProgramFilesDirectory))
			{
				Directory.Delete(ProgramFilesDirectory, recursive: true);
			}

			Startup.Start();
			PackageServer.Start();
		}

		public void Dispose()
		{
			PackageServer.Close();
			Startup.Stop();
		}

		[Fact]
		public async Task StartServesVersionAndMachineAndUnpacksZip7()
		{
			Assert.Contains("\"major\":1", await Client.GetStringAsync("api/version"));
			Assert.Equal($"\"MachineName: {Environment.MachineName}\"", await Client.GetStringAsync("api/machine"));
			Assert.True(File.Exists(Path.Combine(ProgramFilesDirectory, "7-Zip", "7z.exe")));
		}

		[Fact]
		public async Task DeploymentRunsThePackageScriptWithItsParametersAndCleansUp()
		{
			var output = Path.GetTempFileName();
			// The script writes its four parameters one per line, in the order ArtifactPassword,
			// Output, Zip7ExePath, CurrentPowerShellDirectory, which the asserts below read back
			// by index.
			_ = ServePackage("param($CurrentPowerShellDirectory, $Zip7ExePath, $ArtifactPassword, $Output)\n$ArtifactPassword, $Output, $Zip7ExePath, $CurrentPowerShellDirectory | Set-Content $Output");

			Assert.Equal(HttpStatusCode.OK, (await Deploy(Credential, PackageUrl, output)).StatusCode);

			var lines = File.ReadAllLines(output);
			File.Delete(output);
			Assert.Equal(new[] { ElvaroSettings.GetSetting("ArtifactPassword"), output, Path.Combine(ProgramFilesDirectory, "7-Zip", "7z.exe") }, lines.Take(3));
			Assert.StartsWith(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PowerShell"), lines[3]);
			// The working directory and its zip being gone shows the deployment removed them after
			// the script ran.
			Assert.False(Directory.Exists(lines[3]));
			Assert.False(File.Exists($"{lines[3]}.zip"));
		}

		[Fact]
		public async Task DeploymentRefusesAWrongCredentialAndAnotherHostOrPort()
		{
			var download = ServePackage(string.Empty);

			Assert.Equal(HttpStatusCode.InternalServerError, (await Deploy("wrong-credential", PackageUrl, null)).StatusCode);
			Assert.Equal(HttpStatusCode.InternalServerError, (await Deploy(Credential, "http://127.0.0.1:9001/package.zip", null)).StatusCode);
			Assert.Equal(HttpStatusCode.InternalServerError, (await Deploy(Credential, "http://localhost:9002/package.zip", null)).StatusCode);
			// Each refused call is answered without the package being fetched, so the single
			// pending download never completes.
			Assert.False(download.IsCompleted);
		}

		[Fact]
		public async Task DeploymentFailsAndLogsWhenTheScriptWritesAnError()
		{
			var error = $"deployment failed {Guid.NewGuid()}";
			_ = ServePackage($"Write-Error '{error}'");

			Assert.Equal(HttpStatusCode.InternalServerError, (await Deploy(Credential, PackageUrl, null)).StatusCode);

			// ReadWrite sharing lets the test open the log while the service may still hold it
			// open for writing.
			using (var log = new StreamReader(new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elvaro.Deployment.API.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				Assert.Contains(error, log.ReadToEnd());
			}
		}

		private Task ServePackage(string script)
		{
			var package = new MemoryStream();
			using (var zip = new ZipFile { Encryption = EncryptionAlgorithm.PkzipWeak, Password = ElvaroSettings.GetSetting("PackageZipPassword") })
			{
				zip.AddEntry("powershell.ps1", script);
				zip.Save(package);
			}

			// Only the next request on the listener is served; the returned task completes once
			// that response is closed.
			return PackageServer.GetContextAsync().ContinueWith(request =>
			{
				request.Result.Response.OutputStream.Write(package.ToArray(), 0, (int)package.Length);
				request.Result.Response.Close();
			});
		}

		private Task<HttpResponseMessage> Deploy(string credential, string url, string output)
		{
			// Serializes as command.powerShell.url plus command.additionalParameters.Output, and a
			// null output is sent as a JSON null.
			var body = new { command = new { powerShell = new { url }, additionalParameters = new { Output = output } } };
			var request = new HttpRequestMessage(HttpMethod.Post, "api/deployment")
			{
				Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
			};
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", credential);

			return Client.SendAsync(request);
		}
	}

	public class ElvaroSettingsTests
	{
		[Fact]
		public void GetSettingAnswersNullForAMissingKey()
		{
			Assert.Null(ElvaroSettings.GetSetting("NoSuchKey"));
		}
	}
}
