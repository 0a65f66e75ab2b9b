/*
 * OWIN middleware that prints one console line before handing a request to the rest of the
 * pipeline. It prints another once that pipeline completes without throwing.
 */
using Microsoft.Owin;
using System.Threading.Tasks;
using static System.Console;

namespace Elvaro.Deployment.API.MiddlewareComponents
{
	public class HandlingComponent : OwinMiddleware
	{
		public HandlingComponent(OwinMiddleware next)
			: base(next)
		{
		}

		public override async Task Invoke(IOwinContext context)
		{
			WriteLine("Request received");

			await Next.Invoke(context);

			WriteLine("Response sending");
		}
	}
}
