/*
 * Runs ExampleStartup on a real host and checks the notes API end to end. A note posted is read
 * back by id with a wildcard CORS header for any origin. The handler lists notes in insertion
 * order, and a MelrinixException answers with its own status and JSON body.
 */
using Melrinix.X.Example;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.X.Common.Tests
{
	public class ExampleTests
	{
		[Fact]
		public async Task ExampleStartupHostsTheNotesApiWithAnyOriginCors()
		{
			// Every test starts its own host and so an empty store, which is why the first note
			// posted gets id 1.
			await using var host = await TestHost.Start<ExampleStartup>();
			await host.Client.PostAsJsonAsync("api/notes", new Note { Text = "first" });
			var request = new HttpRequestMessage(HttpMethod.Get, "api/notes/1");
			request.Headers.Add("Origin", "http://somewhere.test");

			var response = await host.Client.SendAsync(request);

			Assert.Equal("{\"id\":1,\"text\":\"first\"}", await response.Content.ReadAsStringAsync());
			// The example keeps the default CORS, which answers any origin with "*".
			Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
		}

		[Fact]
		public async Task ExampleHandlerListsTheNotes()
		{
			await using var host = await TestHost.Start<ExampleStartup>();
			await host.Client.PostAsJsonAsync("api/notes", new Note { Text = "first" });
			await host.Client.PostAsJsonAsync("api/notes", new Note { Text = "second" });

			Assert.Equal("[{\"id\":1,\"text\":\"first\"},{\"id\":2,\"text\":\"second\"}]", await host.Client.GetStringAsync("api/notes"));
		}

		[Fact]
		public async Task MelrinixExceptionAnswersWithItsResponse()
		{
			await using var host = await TestHost.Start<ExampleStartup>();

			var missing = await host.Client.GetAsync("api/notes/99");
			// An empty text is refused with 400, and nothing is stored.
			var empty = await host.Client.PostAsJsonAsync("api/notes", new Note { Text = "" });

			Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
			Assert.Equal("{\"statusCode\":404,\"message\":\"Note 99 not found\"}", await missing.Content.ReadAsStringAsync());
			Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
			Assert.Equal("{\"statusCode\":400,\"message\":\"A note needs a text\"}", await empty.Content.ReadAsStringAsync());
		}
	}
}
