/*
 * OWIN middleware that passes each request straight to the next component, without changing the
 * context.
 */
using Microsoft.Owin;
using System.Threading.Tasks;

namespace Elvaro.Deployment.API.MiddlewareComponents
{
	public class ExceptionHandlingComponent : OwinMiddleware
	{
		public ExceptionHandlingComponent(OwinMiddleware next)
			: base(next)
		{
		}

		public override async Task Invoke(IOwinContext context)
		{
			await Next.Invoke(context);
		}
	}
}
