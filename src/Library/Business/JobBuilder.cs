/*
 * Holds one job and runs it synchronously when Build is called.
 */
namespace Elvaro.Deployment.API.Library.Business
{
	public class JobBuilder : IJobBuilder
	{
		private readonly IJob Job;

		public JobBuilder(IJob job)
		{
			Job = job;
		}

		public void Build()
		{
			Job.Execute();
		}
	}
}
