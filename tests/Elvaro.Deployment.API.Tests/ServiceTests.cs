using Elvaro.Deployment.API.Library;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Elvaro.Deployment.API.Tests
{
	public class ServiceTests : IDisposable
	{
		private readonly string ProgramFilesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program_Files");

		private readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(ElvaroSettings.GetSetting("PublishAddress")) };

		private readonly Startup Startup = new Startup();

		public ServiceTests()
		{
			if (Directory.Exists(ProgramFilesDirectory))
			{
				Directory.Delete(ProgramFilesDirectory, recursive: true);
			}

			Startup.Start();
		}

		public void Dispose()
		{
			Startup.Stop();
		}

		[Fact]
		public async Task StartServesVersionAndMachineAndUnpacksZip7()
		{
			Assert.Contains("\"major\":1", await Client.GetStringAsync("api/version"));
			Assert.Equal($"\"MachineName: {Environment.MachineName}\"", await Client.GetStringAsync("api/machine"));
			Assert.True(File.Exists(Path.Combine(ProgramFilesDirectory, "7-Zip", "7z.exe")));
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
