/*
 * Exposes two GET endpoints, api/version and api/machine. They report the running assembly's
 * version number and the host machine's name.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.Web.Http;

namespace Elvaro.Deployment.API.Controllers
{
	[RoutePrefix("api")]
	public class AssemblyController : ApiController
	{
		[HttpGet]
		[Route("version")]
		public Version Version()
		{
			return Assembly.GetExecutingAssembly().GetName().Version;
		}

		[HttpGet]
		[Route("machine")]
		public string Machine()
		{
			return $"MachineName: {Environment.MachineName}";
		}
	}
}
