// Stand-in for Owin and Katana (the packages Owin, Microsoft.Owin, Microsoft.Owin.Cors and Microsoft.Owin.Hosting),
// which NuGet does not serve here: only the members src/ calls. WebApp.Start is an HTTP server on System.Net.HttpListener
// that runs each request through the middlewares in the order they were registered; UseWebApi hands it to Web API.
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Owin
{
	public interface IAppBuilder
	{
		void Use<T>() where T : OwinMiddleware;

		void UseCors(CorsOptions options);

		void UseWebApi(HttpConfiguration configuration);
	}
}

namespace Microsoft.Owin
{
	public interface IOwinContext
	{
		HttpListenerRequest Request { get; }

		HttpListenerResponse Response { get; }
	}

	public abstract class OwinMiddleware
	{
		protected OwinMiddleware(OwinMiddleware next)
		{
			Next = next;
		}

		protected OwinMiddleware Next { get; }

		public abstract Task Invoke(IOwinContext context);
	}
}

namespace Microsoft.Owin.Cors
{
	public class CorsOptions
	{
		/// <summary>
		/// AllowAll here is an empty object that carries no policy. In Katana it carries a policy
		/// provider that allows any origin, header and method.
		/// </summary>
		public static CorsOptions AllowAll => new CorsOptions();
	}

	internal class CorsMiddleware : OwinMiddleware
	{
		public CorsMiddleware(OwinMiddleware next)
			: base(next)
		{
		}

		public override Task Invoke(IOwinContext context)
		{
			var origin = context.Request.Headers["Origin"];
			if (origin == null)
			{
				return Next.Invoke(context);
			}

			context.Response.AddHeader("Access-Control-Allow-Origin", origin);

			var method = context.Request.Headers["Access-Control-Request-Method"];
			if (context.Request.HttpMethod != "OPTIONS" || method == null)
			{
				return Next.Invoke(context);
			}

			context.Response.AddHeader("Access-Control-Allow-Methods", method);
			context.Response.AddHeader("Access-Control-Allow-Headers", context.Request.Headers["Access-Control-Request-Headers"] ?? string.Empty);

			return Task.CompletedTask;
		}
	}
}

namespace Microsoft.Owin.Hosting
{
	public static class WebApp
	{
		public static IDisposable Start<TStartup>(string url)
		{
			var server = new Server(url);

			typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance<TStartup>(), new object[] { server });

			server.Start();

			return server;
		}
	}

	internal class Server : IAppBuilder, IDisposable
	{
		private readonly HttpListener Listener = new HttpListener();

		private readonly List<Func<OwinMiddleware, OwinMiddleware>> Middlewares = new List<Func<OwinMiddleware, OwinMiddleware>>();

		public Server(string url)
		{
			Listener.Prefixes.Add(url);
		}

		public void Use<T>() where T : OwinMiddleware
		{
			Middlewares.Add(next => (OwinMiddleware)Activator.CreateInstance(typeof(T), next));
		}

		/// <summary>
		/// This stub ignores the options argument: any request with an Origin header gets its own
		/// origin, method and requested headers echoed back. Katana's UseCors applies the policy
		/// that the options provide.
		/// </summary>
		public void UseCors(CorsOptions options)
		{
			Use<CorsMiddleware>();
		}

		public void UseWebApi(HttpConfiguration configuration)
		{
			Middlewares.Add(next => new WebApiMiddleware(next, new HttpServer(configuration)));
		}

		public void Start()
		{
			var pipeline = Enumerable.Reverse(Middlewares).Aggregate((OwinMiddleware)null, (next, create) => create(next));

			Listener.Start();

			Task.Run(() => Listen(pipeline));
		}

		private async Task Listen(OwinMiddleware pipeline)
		{
			while (Listener.IsListening)
			{
				var context = new Context(await Listener.GetContextAsync());

				_ = Respond(pipeline, context);
			}
		}

		private static async Task Respond(OwinMiddleware pipeline, Context context)
		{
			try
			{
				await pipeline.Invoke(context);
			}
			catch (Exception)
			{
				context.Response.StatusCode = 500;
			}

			context.Response.Close();
		}

		public void Dispose()
		{
			Listener.Close();
		}
	}

	internal class Context : IOwinContext
	{
		public Context(HttpListenerContext context)
		{
			Request = context.Request;
			Response = context.Response;
		}

		public HttpListenerRequest Request { get; }

		public HttpListenerResponse Response { get; }
	}

	internal class WebApiMiddleware : OwinMiddleware
	{
		private readonly HttpMessageInvoker Invoker;

		public WebApiMiddleware(OwinMiddleware next, HttpMessageHandler handler)
			: base(next)
		{
			Invoker = new HttpMessageInvoker(handler);
		}

		public override async Task Invoke(IOwinContext context)
		{
			var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url)
			{
				Content = new StreamContent(context.Request.InputStream)
			};

			foreach (var name in context.Request.Headers.AllKeys)
			{
				if (!request.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name)))
				{
					request.Content.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name));
				}
			}

			using (var response = await Invoker.SendAsync(request, CancellationToken.None))
			{
				var content = response.Content ?? new ByteArrayContent(new byte[0]);
				var body = await content.ReadAsByteArrayAsync();

				context.Response.StatusCode = (int)response.StatusCode;

				foreach (var header in response.Headers.Concat(content.Headers).Where(header => header.Key != "Content-Length"))
				{
					context.Response.AddHeader(header.Key, string.Join(", ", header.Value));
				}

				context.Response.ContentLength64 = body.Length;
				await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
			}
		}
	}
}
