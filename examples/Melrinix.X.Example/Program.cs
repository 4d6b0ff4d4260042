/*
 * Entry point that either hosts the notes service or, with the two arguments "client" and a base
 * URL, talks to a running service. In client mode it posts a note, reads it back by its id, lists
 * every note and prints a one-line summary.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading.Tasks;

namespace Melrinix.X.Example
{
	public static class Program
	{
		public static async Task Main(string[] args)
		{
			var host = Host.CreateDefaultBuilder(args)
				.ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<ExampleStartup>())
				.Build();

			// The host is built in both modes so the client can take its configuration; in client
			// mode the host is never started.
			if (args.Length == 2 && args[0] == "client")
			{
				var client = new NotesClient(host.Services.GetRequiredService<IConfiguration>(), args[1]);
				var posted = await client.Post("Written by the example's client")
					.ConfigureAwait(false);
				var read = await client.Get(posted.Id)
					.ConfigureAwait(false);
				var all = await client.List()
					.ConfigureAwait(false);
				Console.WriteLine($"posted note {posted.Id} \"{posted.Text}\", read back \"{read.Text}\", {all.Count} notes in all");
				return;
			}

			// Runs the service until shutdown.
			await host.RunAsync()
				.ConfigureAwait(false);
		}
	}
}
