/*
 * Tests await Start with optional key and value settings, send requests through Client, and
 * dispose with await using, which stops and releases the host.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Tests
{
	// Starts a startup the way its users do (generic host, UseStartup) on 127.0.0.1 with a free port.
	public sealed class TestHost : IAsyncDisposable
	{
		private readonly IHost Host;
		public readonly HttpClient Client;

		private TestHost(IHost host)
		{
			Host = host;
			// With port 0 the real address is known only after StartAsync, so the constructor runs
			// after start and reads it from the server.
			var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			Client = new HttpClient { BaseAddress = new Uri(address) };
		}

		public static async Task<TestHost> Start<TStartup>(params (string Key, string Value)[] settings)
			where TStartup : class
		{
			// Listening on port 0 with Development as the environment; a setting with the same key
			// replaces either default.
			var config = new Dictionary<string, string> { ["urls"] = "http://127.0.0.1:0", ["environment"] = "Development" };
			foreach (var (key, value) in settings)
			{
				config[key] = value;
			}

			var host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
				.ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<TStartup>())
				.ConfigureHostConfiguration(builder => builder.AddInMemoryCollection(config))
				.ConfigureLogging(logging => logging.ClearProviders())
				.Build();
			await host.StartAsync()
				.ConfigureAwait(false);
			return new TestHost(host);
		}

		public async ValueTask DisposeAsync()
		{
			Client.Dispose();
			await Host.StopAsync()
				.ConfigureAwait(false);
			Host.Dispose();
		}
	}
}
