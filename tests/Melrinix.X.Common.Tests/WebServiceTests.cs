/*
 * Tests BaseWebService's Operate overloads and success checks against a small local server. Its
 * routes echo the method, Authorization, App-Package header and body, answer empty, fail with 500
 * "boom", or accept only "Bearer good". The server starts on a free port before each test and is
 * disposed after.
 */
using Melrinix.X.Common.RESTAPI.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.X.Common.Tests
{
	/// <summary>
	/// What the echo route reports back about the request it got.
	/// </summary>
	public class Echo
	{
		public string Method { get; set; }
		public string Authorization { get; set; }
		public string AppPackage { get; set; }
		public string Body { get; set; }
	}

	public class TestWebService : BaseWebService
	{
		/// <summary>
		/// Config holds only AppPackage, which the service sends as the App-Package header.
		/// </summary>
		public TestWebService(string appPackage)
			: base(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["AppPackage"] = appPackage }).Build())
		{ }

		protected override void SetAuthHeader(string scheme, string token)
		{
			base.SetAuthHeader(scheme, token);
			// The pause widens the gap between setting the header and sending, so the parallel
			// test would see a token crossing to another call.
			Thread.Sleep(20);
		}

		public Task<Echo> Get(string url)
		{
			return Operate<Echo>(url);
		}

		public Task<Echo> Post(string url, Echo dto)
		{
			return Operate<Echo, Echo>(url, dto);
		}

		public Task<Echo> Send(string url, HttpMethod method)
		{
			return Operate<Echo>(url, method);
		}

		public Task<Echo> Send(string token, string url, Echo dto, HttpMethod method)
		{
			return Operate<Echo, Echo>(token, url, dto, method);
		}

		public Task<bool> WasGetSuccessful(string token, string url)
		{
			return WasGetCallSuccessful(token, url);
		}

		public Task<bool> WasPostSuccessful(string token, string url)
		{
			// The POST check always sends the body "{}".
			return WasPostCallSuccessful(token, url, "{}");
		}
	}

	public class WebServiceTests : IAsyncLifetime
	{
		private WebApplication Server;
		private string Url;

		public async Task InitializeAsync()
		{
			var builder = WebApplication.CreateBuilder();
			builder.Logging.ClearProviders();
			Server = builder.Build();
			// Port 0 lets the system choose; the real address is read after start.
			Server.Urls.Add("http://127.0.0.1:0");
			Server.Map("/echo", async (HttpRequest request) => Results.Json(new Echo
			{
				Method = request.Method,
				Authorization = request.Headers.Authorization,
				AppPackage = request.Headers["App-Package"],
				Body = await new StreamReader(request.Body).ReadToEndAsync(),
			}));
			Server.Map("/empty", () => Results.Ok());
			Server.Map("/fail", () => Results.Text("boom", statusCode: 500));
			Server.Map("/auth", (HttpRequest request) => request.Headers.Authorization == "Bearer good" ? Results.Ok() : Results.Unauthorized());
			await Server.StartAsync();
			Url = Server.Urls.First();
		}

		public Task DisposeAsync()
		{
			return Server.DisposeAsync().AsTask();
		}

		[Fact]
		public async Task OperateSendsEachMethodWithCamelCaseJsonAndHeaders()
		{
			var service = new TestWebService("pkg");

			var get = await service.Get(Url + "/echo");
			var post = await service.Post(Url + "/echo", new Echo { Body = "x" });
			var put = await service.Send("tok", Url + "/echo", new Echo(), HttpMethod.Put);
			var delete = await service.Send(Url + "/echo", HttpMethod.Delete);

			// A GET sends no body, and App-Package comes from the configured value.
			Assert.Equal(("GET", "pkg", ""), (get.Method, get.AppPackage, get.Body));
			Assert.Equal("POST", post.Method);
			Assert.Contains("\"body\":\"x\"", post.Body);
			Assert.Equal(("PUT", "Bearer tok"), (put.Method, put.Authorization));
			// A call without a token sends no Authorization header, even after a PUT with "tok" on
			// the same service.
			Assert.Equal(("DELETE", null), (delete.Method, delete.Authorization));

			var tokens = Enumerable.Range(0, 20).Select(i => "t" + i).ToArray();
			// Twenty parallel PUTs, each with its own token; WhenAll keeps input order, so echo i
			// must carry "Bearer t" plus i.
			var echoes = await Task.WhenAll(tokens.Select(token => Task.Run(() => service.Send(token, Url + "/echo", new Echo(), HttpMethod.Put))));
			Assert.Equal(tokens.Select(token => "Bearer " + token), echoes.Select(echo => echo.Authorization));
		}

		[Fact]
		public async Task FailedStatusThrowsEmptyAnswerGivesDefaultOtherMethodIsRefused()
		{
			var service = new TestWebService("");

			// A failing status throws Exception with the response body as its message.
			Assert.Equal("boom", (await Assert.ThrowsAsync<Exception>(() => service.Get(Url + "/fail"))).Message);
			// An empty answer gives default, which is null here.
			Assert.Null(await service.Get(Url + "/empty"));
			// A method other than GET, POST, PUT and DELETE is refused.
			Assert.Equal("Method not supported", (await Assert.ThrowsAsync<Exception>(() => service.Send(Url + "/echo", HttpMethod.Patch))).Message);
		}

		[Fact]
		public async Task SuccessChecksSendTheirTokenWithTheFirstCall()
		{
			// Fresh instances, so the good token must go with the first call each service makes.
			var getter = new TestWebService("");
			var poster = new TestWebService("");

			Assert.True(await getter.WasGetSuccessful("good", Url + "/auth"));
			Assert.True(await poster.WasPostSuccessful("good", Url + "/auth"));
			// A 401 answer gives false rather than throwing.
			Assert.False(await getter.WasGetSuccessful("wrong", Url + "/auth"));
			Assert.False(await poster.WasPostSuccessful("wrong", Url + "/auth"));
		}
	}
}
