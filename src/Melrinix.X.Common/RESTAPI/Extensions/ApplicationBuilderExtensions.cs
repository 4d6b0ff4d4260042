/*
 * Provides IApplicationBuilder shortcuts: applying a named CORS policy, honoring X-Forwarded-For
 * and X-Forwarded-Proto headers, and serving the Swagger JSON together with a Swagger UI set up by
 * the caller's delegate.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Swashbuckle.AspNetCore.SwaggerUI;
using System;

namespace Melrinix.X.Common.RESTAPI.Extensions
{
	public static class ApplicationBuilderExtensions
	{
		public static IApplicationBuilder AddCors(this IApplicationBuilder app, string policyName)
		{
			return app.UseCors(policyName);
		}

		public static IApplicationBuilder AddForwardHeaders(this IApplicationBuilder app)
		{
			return app.UseForwardedHeaders(new ForwardedHeadersOptions
			{
				ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto
			});
		}

		public static IApplicationBuilder AddSwagger(this IApplicationBuilder app, Action<SwaggerUIOptions> SetSwaggerUI)
		{
			return app.UseSwagger().UseSwaggerUI(SetSwaggerUI);
		}
	}
}
