/*
 * Builds the Swagger setup used by the startup base: a document named from the API version and a
 * Bearer API-key definition read from the Authorization header. It adds a global requirement
 * referencing that definition, and UI options pointing at the matching JSON endpoint.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;
using System.Collections.Generic;

namespace Melrinix.X.Common.RESTAPI.Utils
{
	public static class SwaggerUtilities
	{
		public static void AddSwaggerGen(SwaggerGenOptions options, string title, double version)
		{
			SwaggerAddDoc(options, title, version);
			SwaggerAddSecurityDefinitions(options);
			SwaggerAddSecurityRequirement(options);
		}

		public static void SwaggerAddDoc(SwaggerGenOptions options, string title, double version)
		{
			// With title Orders and version 1.0, the document name and version become v1 and the
			// title Orders.API; SetSwaggerUI builds the same v-name so the UI finds this document.
			options.SwaggerDoc($"v{version}", new OpenApiInfo { Title = title + ".API", Version = $"v{version}" });
		}

		public static void SwaggerAddSecurityDefinitions(SwaggerGenOptions options)
		{
			// add JWT Authentication
			options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
			{
				Description = "Auth Token",
				Name = "Authorization",
				In = ParameterLocation.Header,
				Type = SecuritySchemeType.ApiKey
			});
		}

		public static void SwaggerAddSecurityRequirement(SwaggerGenOptions options)
		{
			options.AddSecurityRequirement(new OpenApiSecurityRequirement
			{
				{
					new OpenApiSecurityScheme
					{
						// The reference Id must equal the name given to AddSecurityDefinition, or
						// the requirement points at no scheme.
						Reference = new OpenApiReference
						{
							Type = ReferenceType.SecurityScheme,
							Id = "Bearer"
						},
						Scheme = "oauth2",
						Name = "Bearer",
						In = ParameterLocation.Header,
					},
					new List<string>()
				}
			});
		}

		public static void SetSwaggerUI(SwaggerUIOptions options, string title, double version)
		{
			// A depth of -1 hides the models section in the UI.
			options.DefaultModelsExpandDepth(-1);
			options.SwaggerEndpoint($"/swagger/v{version}/swagger.json", $"Melrinix.{title} v{version}");
		}
	}
}
