/*
 * Tests BaseStartup through TestStartup and ExtensionsStartup, running real hosts through
 * TestHost. It checks Swagger and static files in Development, and in Production only when the
 * settings allow them. It checks that the database engine setting reaches the matching hook with
 * its connection string, and it checks the overridden CORS, forwarded-header and Swagger setup.
 * The engine tests build no host and only call ConfigureServices on a startup made from in-memory
 * configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.X.Common.Tests
{
	public class BaseStartupTests
	{
		[Fact]
		public async Task DevelopmentServesSwaggerAndStaticFiles()
		{
			await using var host = await TestHost.Start<TestStartup>(("webroot", WebRoot()));

			// The Swagger document path carries "v" plus GetAPIVersion, which is 2 for
			// TestStartup, and the title is the API name plus ".API".
			var swagger = JsonDocument.Parse(await host.Client.GetStringAsync("swagger/v2/swagger.json")).RootElement;

			Assert.Equal("Test.API", swagger.GetProperty("info").GetProperty("title").GetString());
			Assert.Equal("v2", swagger.GetProperty("info").GetProperty("version").GetString());
			Assert.True(swagger.GetProperty("components").GetProperty("securitySchemes").TryGetProperty("Bearer", out _));
			Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync("swagger/index.html")).StatusCode);
			Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync("hello.txt")).StatusCode);
		}

		[Theory]
		[InlineData("false", HttpStatusCode.NotFound)]
		[InlineData("true", HttpStatusCode.OK)]
		public async Task ProductionServesSwaggerAndStaticFilesOnlyWhenSet(string allowed, HttpStatusCode expected)
		{
			// One value drives both flags, so "false" must give 404 and "true" must give 200 for
			// Swagger and static files alike.
			await using var host = await TestHost.Start<TestStartup>(("environment", "Production"), ("webroot", WebRoot()),
				("AllowSwaggerInProduction", allowed), ("UseStaticFilesInProduction", allowed));

			Assert.Equal(expected, (await host.Client.GetAsync("swagger/v2/swagger.json")).StatusCode);
			Assert.Equal(expected, (await host.Client.GetAsync("hello.txt")).StatusCode);
		}

		[Theory]
		[InlineData("Postgres")]
		[InlineData("SQLite")]
		[InlineData("SQLServer")]
		public void KnownEngineReachesItsHookWithItsConnectionString(string engine)
		{
			var startup = StartupWith(engine);

			startup.ConfigureServices(new ServiceCollection());

			// For "SQLite" the expected hook is "SQLite conn-SQLite": the engine name, then the
			// string stored under ConnectionStrings:SQLite.
			Assert.Equal(engine + " conn-" + engine, startup.DbHook);
		}

		[Fact]
		public void NoneDoesNothingAndUnknownEngineThrows()
		{
			var none = StartupWith("None");
			none.ConfigureServices(new ServiceCollection());
			// "None" runs no hook, so DbHook stays null.
			Assert.Null(none.DbHook);

			// An engine name the startup does not know fails in ConfigureServices with this
			// message.
			var ex = Assert.Throws<NotImplementedException>(() => StartupWith("Oracle").ConfigureServices(new ServiceCollection()));
			Assert.Equal("Please use a supported Db engine", ex.Message);
		}

		[Fact]
		public async Task ExtensionsApplyListedCorsForwardedHeadersAndSwagger()
		{
			await using var host = await TestHost.Start<ExtensionsStartup>();

			// Only the listed origin is echoed back; any other origin gets no
			// Access-Control-Allow-Origin header.
			Assert.Equal("http://allowed.test", (await GetWithOrigin(host, "http://allowed.test")).Headers.GetValues("Access-Control-Allow-Origin").Single());
			Assert.False((await GetWithOrigin(host, "http://other.test")).Headers.Contains("Access-Control-Allow-Origin"));

			var request = new HttpRequestMessage(HttpMethod.Get, "api/test/client");
			request.Headers.Add("X-Forwarded-For", "127.0.0.5");
			request.Headers.Add("X-Forwarded-Proto", "https");
			Assert.Equal("\"https 127.0.0.5\"", await (await host.Client.SendAsync(request)).Content.ReadAsStringAsync());

			Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync("swagger/v2/swagger.json")).StatusCode);
			Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync("swagger/index.html")).StatusCode);
		}

		private static Task<HttpResponseMessage> GetWithOrigin(TestHost host, string origin)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, "api/test/ok");
			request.Headers.Add("Origin", origin);
			return host.Client.SendAsync(request);
		}

		private static TestStartup StartupWith(string engine)
		{
			var config = new ConfigurationBuilder()
				.AddInMemoryCollection(new Dictionary<string, string> { ["DatabaseEngine"] = engine, ["ConnectionStrings:" + engine] = "conn-" + engine })
				.Build();
			return new TestStartup(config);
		}

		private static string WebRoot()
		{
			// Each call makes a fresh temporary directory holding hello.txt to serve as the web
			// root.
			var dir = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(Path.Combine(dir, "hello.txt"), "hello");
			return dir;
		}
	}
}
