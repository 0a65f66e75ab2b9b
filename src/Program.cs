/*
 * Runs the API as a Topshelf Windows service under the local system account, starting and stopping
 * one Startup instance.
 */
using Elvaro.Deployment.API.Library;
using Topshelf;

namespace Elvaro.Deployment.API
{
    internal static class Program
    {

		private static void Main(string[] args)
		{
			HostFactory.Run(x =>
			{
				// Restarts the service one minute after each of its first three failures, and only
				// when it crashes.
				x.EnableServiceRecovery(r =>
				{
					r.RestartService(1);
					r.RestartService(1);
					r.RestartService(1);
					r.OnCrashOnly();
				});
				x.Service<Startup>(s =>
				{
					s.ConstructUsing(name => new Startup());
					s.WhenStarted(tc => tc.Start());
					s.WhenStopped(tc => tc.Stop());
				});
				x.RunAsLocalSystem();

				x.SetDescription("Elvaro.Deployment API");
				x.SetDisplayName("Elvaro.Deployment");
				x.SetServiceName("Elvaro.Deployment");
			});
		}
	}
}
