using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SelleBex.Models;
using SelleBex.Services;
using SelleBex.Services.Classification;
using SelleBex.Services.PrepareClassifiers;
using SelleBex.Services.PrepareData;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.Filters;

namespace SelleBex
{
	public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public IConfiguration Configuration { get; }

		// This method gets called by the runtime. Use this method to add services to the container.
		public void ConfigureServices(IServiceCollection services)
		{
			services.AddMvc(options => options.EnableEndpointRouting = false)
				.SetCompatibilityVersion(CompatibilityVersion.Version_2_2)
				.AddNewtonsoftJson();

			services.AddSwaggerGen(c =>
			{
				// Add documentation
				c.SwaggerDoc("v1", new OpenApiInfo { Title = "WEB API", Version = "v1" });
				
				// Set the method comments path
				var xmlPath = AppDomain.CurrentDomain.BaseDirectory + @"SelleBex.xml";
				// IncludeXmlComments reads this file at startup, so the build must emit
				// SelleBex.xml next to the assembly or Swagger generation fails.
				c.IncludeXmlComments(xmlPath);

				// For examples
				c.ExampleFilters();
			});
			services.AddSwaggerExamplesFromAssemblyOf<TrainTestExample>();

			// Scoped registrations give each HTTP request its own instances; the services hold
			// only a logger, so nothing is shared between requests.
			services.AddScoped<IImportDatasetsService, ImportDatasetsService>();
			services.AddScoped<IPrepareClassificationDatasetService, PrepareClassificationDatasetService>();
			services.AddScoped<ICleanService, CleanService>();
			services.AddScoped<IPrepareTrainTestDatasetService, PrepareTrainTestDatasetService>();
			services.AddScoped<IPrepareClassifiersService, PrepareClassifiersService>();
            services.AddScoped<IClassificationService, ClassificationService>();
		}

		// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
		public void Configure(IApplicationBuilder app, IHostingEnvironment env)
		{
			// Developer exception pages expose stack traces and are enabled only in the
			// Development environment; elsewhere HSTS is sent instead.
			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			else
			{
				app.UseHsts();
			}

			// Activate the middleware for documentation
			app.UseSwagger();
			app.UseSwaggerUI(c =>
			{
				c.SwaggerEndpoint("/swagger/v1/swagger.json", "SelleBex");
			});

			// Swagger is registered before HTTPS redirection and MVC, so its endpoints are served
			// before controller routing runs.
			app.UseHttpsRedirection();
			app.UseMvc();
		}
	}
}
