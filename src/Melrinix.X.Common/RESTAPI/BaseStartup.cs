/*
 * Serves as an abstract ASP.NET Core startup that subclasses fill in through virtual hooks.
 * ConfigureServices registers the any-origin CORS policy, the multipart size limit and the DI
 * container: configuration, the database chosen by DatabaseEngine, then repositories, services and
 * hosted services. It also registers controllers and Swagger generation named by GetAPIName and
 * GetAPIVersion. Configure then builds the request pipeline in a fixed order: forwarded headers,
 * CORS, optional Swagger, subclass middlewares, optional static files, routing with controller
 * endpoints, and last ConfigureApp.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Melrinix.X.Common.RESTAPI.Extensions;
using Melrinix.X.Common.RESTAPI.Utils;

namespace Melrinix.X.Common.RESTAPI
{
	public abstract class BaseStartup
	{
		#region Startup
		public IConfiguration Configuration { get; }

		protected BaseStartup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public virtual void ConfigureServices(IServiceCollection services)
		{
			AddCors(services);
			ConfigureFormOptions(services);
			ConfigureDIContainer(services);
			services.AddControllers();

			services.AddSwaggerGen(c =>
			{
				SwaggerUtilities.AddSwaggerGen(c, GetAPIName(), GetAPIVersion());
			});
		}

		public virtual void Configure(IApplicationBuilder app, IWebHostEnvironment env)
		{
			// Runs first so later middleware sees the client address and scheme taken from
			// X-Forwarded-For and X-Forwarded-Proto.
			app.AddForwardHeaders();
			AddCors(app);

			// GetValue<bool> yields false when the key is missing, so outside Development Swagger
			// is served only when AllowSwaggerInProduction is set to true.
			bool envDecidesAdditionSwagger = Configuration.GetValue<bool>("AllowSwaggerInProduction");

			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
				AddSwagger(app);
			}
			else if (!env.IsDevelopment() && envDecidesAdditionSwagger)
			{
				AddSwagger(app);
			}

			// Subclass middleware is added after CORS and Swagger but before routing, so it runs
			// ahead of every controller endpoint.
			AddMiddlewares(app);
			AddUseStaticFiles(app, env);
			ConfigureRouting(app);
			ConfigureApp(app);
		}

		protected virtual void ConfigureRouting(IApplicationBuilder app)
		{
			app.UseRouting();
			app.UseEndpoints(endpoints =>
			{
				endpoints.MapControllers();
			});
		}

		protected virtual void AddUseStaticFiles(IApplicationBuilder app, IWebHostEnvironment env)
		{
			// As with Swagger, a missing key reads as false, and static files are then served only
			// in Development.
			bool envDecidesAdditionStaticFiles = Configuration.GetValue<bool>("UseStaticFilesInProduction");
			if (env.IsDevelopment() || (!env.IsDevelopment() && envDecidesAdditionStaticFiles))
			{
				app.UseStaticFiles();
			}
		}

		protected virtual void ConfigureApp(IApplicationBuilder app)
		{ }

		#endregion Startup

		#region ConfigureServices

		/// <summary>
		/// Name and version feed both the Swagger document and the Swagger UI endpoint, so each
		/// must return the same value on every call.
		/// </summary>
		protected abstract string GetAPIName();

		protected abstract double GetAPIVersion();

		protected virtual void ConfigureDIContainer(IServiceCollection services)
		{
			services.AddSingleton(Configuration);

			ConfigureDbContext(services, Configuration);
			AddRepositories(services);
			AddServices(services);
			AddHostedServices(services);
		}

		protected virtual void ConfigureFormOptions(IServiceCollection services)
		{
			services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(x => x.MultipartBodyLengthLimit = GetMaxRequestBodySize());
		}

		protected virtual long GetMaxRequestBodySize()
		{
			// 1024 * 1024 * 1024 = 1,073,741,824 bytes, which still fits in an int before widening
			// to long.
			return 1024 * 1024 * 1024;
		}

		protected virtual void AddCors(IServiceCollection services)
		{
			// The policy name must match the one passed to UseCors in the pipeline overload of
			// AddCors.
			services.AddCors(x => x.AddPolicy("AnyOrigin", policy =>
			{
				policy.AllowAnyMethod();
				policy.AllowAnyOrigin();
				policy.AllowAnyHeader();
			}));
		}

		#endregion ConfigureServices

		#region Startup Middlewares

		protected virtual void AddCors(IApplicationBuilder app)
		{
			app.UseCors("AnyOrigin");
		}

		protected virtual void AddMiddlewares(IApplicationBuilder app)
		{ }

		#endregion Startup Middlewares

		#region Swagger

		protected virtual void AddSwagger(IApplicationBuilder app)
		{
			app.UseSwagger();

			app.UseSwaggerUI(c =>
			{
				SwaggerUtilities.SetSwaggerUI(c, GetAPIName(), GetAPIVersion());
			});
		}

		#endregion Swagger

		#region Db

		protected virtual void ConfigureDbContext(IServiceCollection services, IConfiguration config)
		{
			// The engine name doubles as the connection-string key, e.g. DatabaseEngine = Postgres
			// reads ConnectionStrings:Postgres; matching is case-sensitive, so any non-empty value
			// other than None and the three listed names throws.
			var dbEngine = config["DatabaseEngine"];
			var connectionString = config.GetConnectionString(dbEngine);

			if (string.IsNullOrEmpty(dbEngine) || dbEngine == "None")
			{
				return;
			}
			else if (dbEngine == "Postgres")
			{
				ConfigurePostgresDbContext(services, connectionString);
			}
			else if (dbEngine == "SQLite")
			{
				ConfigureSQLiteDbContext(services, connectionString);
			}
			else if (dbEngine == "SQLServer")
			{
				ConfigureSQLServerDbContext(services, connectionString);
			}
			else
			{
				throw new System.NotImplementedException("Please use a supported Db engine");
			}
		}

		/// <summary>
		/// Each engine method throws by default, so a subclass that sets DatabaseEngine to that
		/// engine must override it to register its DbContext.
		/// </summary>
		protected virtual void ConfigurePostgresDbContext(IServiceCollection services, string connectionString)
		{
			throw new System.NotImplementedException();
		}

		protected virtual void ConfigureSQLiteDbContext(IServiceCollection services, string connectionString)
		{
			throw new System.NotImplementedException();
		}

		protected virtual void ConfigureSQLServerDbContext(IServiceCollection services, string connectionString)
		{
			throw new System.NotImplementedException();
		}

		#endregion Db

		#region DI

		protected virtual void AddRepositories(IServiceCollection services)
		{ }

		protected virtual void AddServices(IServiceCollection services)
		{ }

		protected virtual void AddHostedServices(IServiceCollection services)
		{ }

		#endregion DI
	}
}
