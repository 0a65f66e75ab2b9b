/*
 * Hosts the web API. Start configures log4net, reads the publish address and starts an OWIN
 * server. The server calls Configuration on its own Startup instance to set up routes, camelCase
 * JSON, the console and pass-through middleware, open CORS and Web API, and then to extract the
 * bundled 7-Zip. Stop disposes the server that Start saved in WebApp.
 */
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Serialization;
using Owin;
using Elvaro.Deployment.API.Library;
using Elvaro.Deployment.API.Library.Business;
using Elvaro.Deployment.API.Library.Core.Compression;
using Elvaro.Deployment.API.MiddlewareComponents;
using log4net.Config;
using System;
using System.IO;
using System.Net.Http.Formatting;
using System.Web.Http;

namespace Elvaro.Deployment.API
{
	public class Startup
	{
		private IDisposable WebApp;

		public void Start()
		{
			// Logging is configured from the executable's config file before anything else runs.
			XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elvaro.Deployment.API.exe.config")));

			var baseAddress = ElvaroSettings.GetSetting("PublishAddress");
			WebApp = Microsoft.Owin.Hosting.WebApp.Start<Startup>(url: baseAddress);

			Console.WriteLine("Elvaro.Deployment starting at {0}", baseAddress);
		}

		public void Stop()
		{
			WebApp.Dispose();

			Console.WriteLine("Elvaro.Deployment stopping");
		}

		public void Configuration(IAppBuilder pAppBuilder)
		{
			var config = new HttpConfiguration();

			SetRouteConfig(config);
			SetFormattersSetting(config);

			SetMiddlewareComponents(pAppBuilder);

			// CORS is added after the custom middleware, so those components run first on each
			// request.
			pAppBuilder.UseCors(CorsOptions.AllowAll);
			pAppBuilder.UseWebApi(config);

			// Runs on each server start, before any request is served, so scripts receive a path
			// to an extracted 7z.exe. Overwriting replaces files left by an earlier start.
			UnZipZip7();
		}

		private void SetRouteConfig(HttpConfiguration config)
		{
			config.MapHttpAttributeRoutes();

			// The convention route api/{controller} sends POST api/deployment to
			// DeploymentController's HttpPost action. Attribute routes cover api/version and
			// api/machine.
			config.Routes.MapHttpRoute(
				name: "DefaultApi",
				routeTemplate: "api/{controller}",
				defaults: new { id = string.Empty, parameters = string.Empty });

		}

		private void SetFormattersSetting(HttpConfiguration config)
		{
			config.Formatters.Clear();
			config.Formatters.Add(new JsonMediaTypeFormatter());

			config.Formatters.JsonFormatter.SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver(),
				NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
			};
		}

		private void SetMiddlewareComponents(IAppBuilder pAppBuilder)
		{
			pAppBuilder.Use<HandlingComponent>();
			pAppBuilder.Use<ExceptionHandlingComponent>();
		}

		public void UnZipZip7()
		{
			var zip7 = new Zip7();

			using (var compresser = new ZipFileCompresser(
				zipFilePath: zip7.ProgramFilesZipPath,
				encryption: Ionic.Zip.EncryptionAlgorithm.PkzipWeak,
				Password: null))
			{
				compresser.ExtractAll(
					outputPath: zip7.ProgramFilesDirectory,
					action: Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
			}
		}
	}
}
