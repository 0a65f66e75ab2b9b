/*
 * Runs a script package's steps in order: download, unzip, then invoke. Flush is called afterwards
 * even when one of those steps throws.
 */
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
			try
			{
				PowerShell.Download();

				PowerShell.UnZip();

				PowerShell.Invoke();
			}
			finally
			{
				PowerShell.Flush();
			}
		}
	}
}
