// Working replacement for Griffin.WebServer (the outside HTTP server library), written for this
// project: the modules that answer requests, asked in the order they were added.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Griffin.WebServer.Modules
{
	public enum ModuleResult
	{
		// Not answered here: the next module is asked.
		Continue,
		RequestHandled
	}

	public interface IAsyncModuleResult
	{
		ModuleResult Result { get; }
	}

	public class AsyncModuleResult : IAsyncModuleResult
	{
		public AsyncModuleResult(IHttpContext context, ModuleResult result)
		{
			Result = result;
		}

		public ModuleResult Result { get; }
	}

	public interface IWorkerModule
	{
		void BeginRequest(IHttpContext context);
		void EndRequest(IHttpContext context);
		// Calls back once the module is done, on any thread.
		void HandleRequestAsync(IHttpContext context, Action<IAsyncModuleResult> callback);
		ModuleResult HandleRequest(IHttpContext context);
	}

	public class ModuleManager
	{
		readonly List<IWorkerModule> modules = new List<IWorkerModule>();

		public void Add(IWorkerModule module)
		{
			if (module == null)
			{
				throw new ArgumentNullException("module");
			}
			modules.Add(module);
		}

		// Every module sees BeginRequest, then they are asked in turn through HandleRequestAsync
		// until one has handled the request, then every module sees EndRequest. Nobody handling
		// it is answered 404. Exceptions go on to the server.
		internal async Task Process(IHttpContext context)
		{
			foreach (IWorkerModule module in modules)
			{
				module.BeginRequest(context);
			}

			bool handled = false;
			try
			{
				foreach (IWorkerModule module in modules)
				{
					var done = new TaskCompletionSource<IAsyncModuleResult>(TaskCreationOptions.RunContinuationsAsynchronously);
					module.HandleRequestAsync(context, result => done.TrySetResult(result));
					if ((await done.Task).Result == ModuleResult.RequestHandled)
					{
						handled = true;
						break;
					}
				}
			}
			finally
			{
				foreach (IWorkerModule module in modules)
				{
					module.EndRequest(context);
				}
			}

			if (!handled)
			{
				context.Response.StatusCode = 404;
				context.Response.ReasonPhrase = "Not Found";
			}
		}
	}
}
