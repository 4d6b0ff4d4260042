/*
 * Test doubles for the common library. TestStartup names the API "Test" version 2, maps a
 * minimal-API route and records which database hook ran. ExtensionsStartup swaps in listed-origin
 * CORS and explicit Swagger setup. TestController and TestHandler answer "ok" with 200 and turn
 * any other kind into an exception from TestHandler.Error, so the tests can see how each one is
 * mapped.
 */
using Melrinix.X.Common.RESTAPI;
using Melrinix.X.Common.RESTAPI.Controllers;
using Melrinix.X.Common.RESTAPI.Extensions;
using Melrinix.X.Common.RESTAPI.Handlers;
using Melrinix.X.Common.RESTAPI.Utils;
using Melrinix.X.Common.UserResponse.Exceptions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Tests
{
	public class TestStartup : BaseStartup
	{
		/// <summary>
		/// Set by whichever database hook ran, as the engine name plus the connection string; null
		/// while none has run.
		/// </summary>
		public string DbHook;

		public TestStartup(IConfiguration configuration)
			: base(configuration)
		{ }

		protected override string GetAPIName()
		{
			return "Test";
		}

		protected override double GetAPIVersion()
		{
			return 2;
		}

		protected override void ConfigureApp(IApplicationBuilder app)
		{
			app.UseEndpoints(endpoints => endpoints.MapGet("handler/{kind}", TestHandler.Get));
		}

		/// <summary>
		/// The hooks only record their call instead of registering a context, so the tests need no
		/// database.
		/// </summary>
		protected override void ConfigurePostgresDbContext(IServiceCollection services, string connectionString)
		{
			DbHook = "Postgres " + connectionString;
		}

		protected override void ConfigureSQLiteDbContext(IServiceCollection services, string connectionString)
		{
			DbHook = "SQLite " + connectionString;
		}

		protected override void ConfigureSQLServerDbContext(IServiceCollection services, string connectionString)
		{
			DbHook = "SQLServer " + connectionString;
		}
	}

	public class ExtensionsStartup : TestStartup
	{
		public ExtensionsStartup(IConfiguration configuration)
			: base(configuration)
		{ }

		protected override void AddCors(IServiceCollection services)
		{
			// The policy name "Listed" ties this registration to the middleware call below.
			services.AllowCors(new[] { "http://allowed.test" }, "Listed");
		}

		protected override void AddCors(IApplicationBuilder app)
		{
			app.AddCors("Listed");
		}

		protected override void AddSwagger(IApplicationBuilder app)
		{
			app.AddSwagger(options => SwaggerUtilities.SetSwaggerUI(options, "Test", 2));
		}
	}

	[Route("api/test")]
	public class TestController : BaseController
	{
		public TestController(ILogger<TestController> logger)
			: base(logger)
		{ }

		[HttpGet("{kind}")]
		public ActionResult Get(string kind)
		{
			// The route value passes through Perform as an object and is cast back.
			return Perform(kind, param => Answer((string)param));
		}

		[HttpGet("async/{kind}")]
		public Task<ActionResult> GetAsync(string kind)
		{
			return PerformAsync(() => Task.FromResult(Answer(kind)));
		}

		[HttpGet("plain/{kind}")]
		public ActionResult GetPlain(string kind)
		{
			return Perform(() => Answer(kind));
		}

		[HttpGet("client")]
		public ActionResult GetClient()
		{
			// Reports scheme and remote address so a test can see that forwarded headers took
			// effect.
			return Ok(Request.Scheme + " " + HttpContext.Connection.RemoteIpAddress);
		}

		private ActionResult Answer(string kind)
		{
			return kind == "ok" ? Ok(kind) : throw TestHandler.Error(kind);
		}
	}

	public class TestHandler : BaseHandler
	{
		public static Task<IResult> Get(string kind)
		{
			// The throw happens inside the lambda, so PerformAsync sees it and not the caller.
			return PerformAsync(() => kind == "ok" ? Task.FromResult(Results.Ok(kind)) : throw Error(kind));
		}

		public static Exception Error(string kind)
		{
			// "melrinix" gives a MelrinixException with 418. "token" and "db" give plain
			// exceptions whose messages alone decide their mapping, and "other" gives a nested
			// one.
			switch (kind)
			{
				case "melrinix":
					return new MelrinixException(418, "teapot");
				case "token":
					return new Exception("The token was invalidated");
				case "db":
					return new Exception("The database operation was expected to affect 1 row(s)");
				case "other":
					return new Exception("outer ", new Exception("inner"));
				default:
					// Any other kind is read as a status code, so "429" gives status 429; a
					// non-numeric kind makes int.Parse throw FormatException.
					return new BadHttpRequestException("bad request", int.Parse(kind));
			}
		}
	}
}
