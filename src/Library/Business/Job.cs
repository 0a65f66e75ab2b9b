using System.Management.Automation;

namespace Elvaro.Deployment.API.Library.Business
{
	public class Job : IJob
	{
		private readonly PowerShell PowerShell;

		public Job(PowerShell powerShell)
		{
			PowerShell = powerShell;
		}

		public void Execute()
		{
			PowerShell.Download();

			PowerShell.UnZip();

			PowerShell.Invoke();

			PowerShell.Flush();
		}
	}
}
