/*
 * JSON shapes of a deployment request and its response. The request carries the package URL and
 * optional extra script parameters.
 */
using System.Collections.Generic;

namespace Elvaro.Deployment.API.Library.Models
{
	public class DeployRequest
	{
		public Command Command { set; get; }
	}

	public class DeployResponse
	{
		public object Result { set; get; }
	}

	public class Command
	{
		public PowerShell PowerShell { set; get; }

		public Dictionary<string, string> AdditionalParameters { set; get; }
	}

	public class PowerShell
	{
		public string URL { set; get; }
	}
}
