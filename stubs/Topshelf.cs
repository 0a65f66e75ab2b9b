// Stand-in for Topshelf, which NuGet does not serve here: only the members Program.cs calls. It runs the service in the
// console, as Topshelf does when started with no arguments, until Ctrl+C. Service recovery and the account belong to the
// Windows service manager, which is not here: they are kept, with no effect.
using System;
using System.Threading;

namespace Topshelf
{
	public static class HostFactory
	{
		public static void Run(Action<HostConfigurator> configure)
		{
			var host = new HostConfigurator();

			configure(host);

			host.Run();
		}
	}

	public class HostConfigurator
	{
		private string ServiceName;

		private Action<string, Action> RunService;

		public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
		{
			configure(new ServiceRecoveryConfigurator());
		}

		public void Service<T>(Action<ServiceConfigurator<T>> configure)
		{
			var service = new ServiceConfigurator<T>();

			configure(service);

			RunService = (name, wait) =>
			{
				var instance = service.Factory(name);

				service.Started(instance);
				wait();
				service.Stopped(instance);
			};
		}

		public void RunAsLocalSystem()
		{
		}

		public void SetDescription(string description)
		{
		}

		public void SetDisplayName(string displayName)
		{
		}

		public void SetServiceName(string serviceName)
		{
			ServiceName = serviceName;
		}

		internal void Run()
		{
			RunService(ServiceName, () =>
			{
				var stop = new ManualResetEvent(false);

				Console.CancelKeyPress += (sender, e) =>
				{
					e.Cancel = true;
					stop.Set();
				};

				Console.WriteLine("The {0} service is now running, press Control+C to exit.", ServiceName);
				stop.WaitOne();
			});
		}
	}

	public class ServiceRecoveryConfigurator
	{
		public void RestartService(int delayInMinutes)
		{
		}

		public void OnCrashOnly()
		{
		}
	}

	public class ServiceConfigurator<T>
	{
		internal Func<string, T> Factory;

		internal Action<T> Started;

		internal Action<T> Stopped;

		public void ConstructUsing(Func<string, T> factory)
		{
			Factory = factory;
		}

		public void WhenStarted(Action<T> started)
		{
			Started = started;
		}

		public void WhenStopped(Action<T> stopped)
		{
			Stopped = stopped;
		}
	}
}
