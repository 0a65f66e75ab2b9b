/*
 * Downloads one file synchronously from a URL into a target folder under a given file name. Each
 * request it makes gets a one-hour timeout.
 */
using System;
using System.Net;

namespace Elvaro.Deployment.API.Library.Business
{
	public class PowerShellWebClient : WebClient
	{
		private readonly string Address;

		private readonly string Target;

		private readonly string FileName;

		private readonly int ExtendedTimeout = 3600 * 1000; // 1h

		public PowerShellWebClient(string address, string target, string fileName)
		{
			this.Address = address;
			this.Target = target;
			this.FileName = fileName;
		}

		/// <summary>
		/// WebClient calls this for each request it creates, so the longer timeout applies to the
		/// download.
		/// </summary>
		protected override WebRequest GetWebRequest(Uri address)
		{
			var webRequest = base.GetWebRequest(address);
			if (webRequest != null)
			{
				webRequest.Timeout = ExtendedTimeout;
			}

			return webRequest;
		}

		public void Download()
		{
			var uri = new Uri(Address);

			DownloadProgressChanged += WebClientDownloadProgressChanged;
			DownloadDataCompleted += WebClientDownloadCompleted;

			// The target and file name are joined with a backslash. For example, C:\app\PowerShell
			// and g.zip give C:\app\PowerShell\g.zip.
			DownloadFile(uri, $"{Target}\\{FileName}");
		}

		private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			Console.WriteLine("Download status: {0}%.", e.ProgressPercentage);
		}

		private void WebClientDownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			Console.WriteLine("Download finished!");
		}
	}
}
