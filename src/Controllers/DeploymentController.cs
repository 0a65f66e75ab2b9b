/*
 * Handles a deployment POST. The credential in the Authorization header is hashed with MD5 and
 * compared to a configured hash, and the package URL must share scheme, host and port with the
 * configured CI host. Only when both checks pass does it build a Job and run it synchronously
 * within the request. Any exception, including a missing header or a null Command, is logged with
 * the serialized request and then rethrown.
 */
using log4net;
using Newtonsoft.Json;
using Elvaro.Deployment.API.Library.Business;
using Elvaro.Deployment.API.Library.Core.Cryptography;
using Elvaro.Deployment.API.Library.Models;
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Http;

namespace Elvaro.Deployment.API.Controllers
{
	public class DeploymentController : ApiController
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		[HttpPost]
		public DeployResponse Deployment([FromBody] DeployRequest request)
		{
			try
			{
				var md5Cryptography = new MD5Cryptography(MD5.Create());
				// Only the parameter part of the header is hashed, such as abc in 'Bearer abc'.
				// The hex comparison ignores letter case.
				if (!md5Cryptography.VerifyMd5Hash(Request.Headers.Authorization.Parameter, ApplicationConfiguration.CICredentialCryptographyMD5Hash))
				{
					throw new UnauthorizedAccessException();
				}

				if (Uri.Compare(new Uri(ApplicationConfiguration.CIHost), new Uri(request.Command.PowerShell.URL), UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					throw new UnauthorizedAccessException();
				}

				IJobBuilder builder = new JobBuilder(
					job: new Job(
						powerShell: new Library.Business.PowerShell(
							url: request.Command.PowerShell.URL,
							additionalParameters: request.Command.AdditionalParameters)));

				builder.Build();

				// This returns only after the whole job has finished. Startup's serializer drops
				// null members, so the body serializes as {}.
				return new DeployResponse() { Result = null };
			}
			catch (Exception ex)
			{
				string logMessage = string.Empty;
				string lineSeperator = "**********";

				logMessage += $"{lineSeperator}{Environment.NewLine}";
				logMessage += $"* Request:{(request != null ? JsonConvert.SerializeObject(request) : null)} {Environment.NewLine}";
				logMessage += $"* Exception message:{ex.Message} {Environment.NewLine}";
				logMessage += $"* Exception stack trace:{ex.StackTrace}";
				logMessage += $"{Environment.NewLine}{lineSeperator}";

				log.Error(logMessage);

				throw ex;
			}
		}
	}
}
