/*
 * Checks how the Perform helpers of BaseController and BaseHandler turn answers and exceptions
 * into HTTP responses, using the routes of TestStartup.
 */
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.X.Common.Tests
{
	public class ResponseTests
	{
		[Fact]
		public async Task EveryPerformFormAnswersAndMapsErrors()
		{
			await using var host = await TestHost.Start<TestStartup>();

			// "", "async/" and "plain/" reach Perform with a parameter, PerformAsync, and Perform
			// without one.
			foreach (var form in new[] { "", "async/", "plain/" })
			{
				Assert.Equal("\"ok\"", await host.Client.GetStringAsync("api/test/" + form + "ok"));
				Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync("api/test/" + form + "404")).StatusCode);
			}
		}

		/// <summary>
		/// Each row gives the kind, the controller's status and title, the handler's status and
		/// title, then the expected message. A null title expects a MelrinixException body with
		/// statusCode and message, and any other title expects a problem body with title and
		/// detail. Controller and handler differ only for "db": 409 "Concurrency error" against 400
		/// "Error". "other" shows outer and inner messages joined.
		/// </summary>
		[Theory]
		[InlineData("melrinix", 418, null, 418, null, "teapot")]
		[InlineData("404", 404, "Not found", 404, "Not found", "bad request")]
		[InlineData("401", 401, "Unauthorized", 401, "Unauthorized", "bad request")]
		[InlineData("403", 403, "Forbidden", 403, "Forbidden", "bad request")]
		[InlineData("406", 406, "Not Acceptable", 406, "Not Acceptable", "bad request")]
		[InlineData("429", 429, "Thrown exception", 429, "Thrown exception", "bad request")]
		[InlineData("token", 403, "Unauthorized", 403, "Unauthorized", "The token was invalidated")]
		[InlineData("db", 409, "Concurrency error", 400, "Error", "The database operation was expected to affect 1 row(s)")]
		[InlineData("other", 400, "Error", 400, "Error", "outer inner")]
		public async Task ExceptionsMapToTheirAnswers(string kind, int controllerStatus, string controllerTitle, int handlerStatus, string handlerTitle, string message)
		{
			await using var host = await TestHost.Start<TestStartup>();

			await AssertAnswer(host, "api/test/" + kind, controllerStatus, controllerTitle, message);
			await AssertAnswer(host, "handler/" + kind, handlerStatus, handlerTitle, message);
		}

		private static async Task AssertAnswer(TestHost host, string path, int status, string title, string message)
		{
			var response = await host.Client.GetAsync(path);
			var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

			Assert.Equal(status, (int)response.StatusCode);
			// No title means a MelrinixException body rather than a problem body.
			if (title == null)
			{
				Assert.Equal(status, body.GetProperty("statusCode").GetInt32());
				Assert.Equal(message, body.GetProperty("message").GetString());
			}
			else
			{
				Assert.Equal(title, body.GetProperty("title").GetString());
				Assert.Equal(message, body.GetProperty("detail").GetString());
			}
		}
	}
}
