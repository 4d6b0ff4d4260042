/*
 * Configures the example notes service on BaseStartup as API "Example" version 1. It registers a
 * single NoteStore shared by every request and maps GET api/notes to the list handler.
 */
using Melrinix.X.Common.RESTAPI;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Melrinix.X.Example
{
	public class ExampleStartup : BaseStartup
	{
		public ExampleStartup(IConfiguration configuration)
			: base(configuration)
		{ }

		protected override string GetAPIName()
		{
			return "Example";
		}

		protected override double GetAPIVersion()
		{
			return 1;
		}

		protected override void AddServices(IServiceCollection services)
		{
			services.AddSingleton<NoteStore>();
		}

		protected override void ConfigureApp(IApplicationBuilder app)
		{
			app.UseEndpoints(endpoints => endpoints.MapGet("api/notes", NotesHandler.List));
		}
	}
}
