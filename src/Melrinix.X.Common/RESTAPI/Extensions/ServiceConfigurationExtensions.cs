/*
 * Registers a named CORS policy that admits only the given origins while allowing any method and
 * header; the same name must later be passed to UseCors.
 */
using Microsoft.AspNetCore.Cors;
using Microsoft.Extensions.DependencyInjection;

namespace Melrinix.X.Common.RESTAPI.Extensions
{
	public static class ServiceConfigurationExtensions
	{
		public static IServiceCollection AllowCors(this IServiceCollection services, string[] origins, string policyName)
		{
			return services.AddCors(options =>
			{
				options.AddPolicy(name: policyName, builder =>
				{
					builder
						.WithOrigins(origins)
						.AllowAnyMethod()
						.AllowAnyHeader();
				});
			});
		}
	}
}
