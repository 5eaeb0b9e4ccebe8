/*
 * Sets up the API's services and request pipeline. The host first calls ConfigureServices, which
 * registers controllers, shared infrastructure, the database context, TokenAuthFilter, a CORS
 * policy allowing any origin, method and header, JWT bearer authentication, one AutoMapper
 * instance and versioned Swagger generation; then Configure orders the middleware. JWT validation
 * takes issuer, audience and signing key from the Jwt configuration section, the DatabaseProvider
 * setting picks the database engine, and the Swagger UI lists one document per API version found
 * by the version explorer.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Converters;
using System;
using System.Text;
using AutoMapper.Execution;
using PQComplaintBL.Common;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerUI;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.HttpsPolicy;
using PQComplaintAPI.Common;
using PQComplaintBL.DBModels;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;

namespace PQComplaintAPI
{
    public class Startup
    {
        #region Constructor
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }
        #endregion

        #region Properties
        public IConfiguration Configuration { get; }
        #endregion

        #region ConfigureServices Method
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddSharedInfrastructure(Configuration);
            services.AddDbContext<PQComplaintDbContext>(ConfigureDbContext);
            // Scoped registration lets ServiceFilter resolve TokenAuthFilter from the request's
            // services; without it, requests to LoginAppUser fail while resolving the filter.
            services.AddScoped<TokenAuthFilter>();

            #region Enabling CORS
            //https://docs.microsoft.com/en-us/aspnet/core/security/cors?view=aspnetcore-3.1#enable-cors-with-middleware
            services.AddCors(options =>
            {
                // Configure applies this policy by the same name, so the two strings must stay
                // equal.
                options.AddPolicy("AllowAllOrigins", builder =>
                {
                    builder.AllowAnyOrigin()
                           .AllowAnyMethod()
                           .AllowAnyHeader();
                });
            });
            //AddCors should be here before other AddMvcCore
            #endregion

            #region Adding JwtAuthentication

            services.AddAuthentication(opt =>
            {
                // With both defaults set to the bearer scheme, authentication and challenges use
                // JWT without endpoints naming a scheme, so an unauthenticated call to a protected
                // endpoint gets a bearer 401.
                opt.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                opt.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
            })
            .AddJwtBearer(ConfigureJwtBearer);
            #endregion

            #region AutoMapper Configurations

            // The mapper built from this configuration is registered once and shared.
            var autoMapperConfig = new MapperConfiguration(cfg =>
            {
                // The mapper sees only mappings in GeneralProfile; the configuration is fixed once
                // built, so profiles must be added inside this lambda.
                cfg.AddProfile(new GeneralProfile());
            });
            services.AddSingleton(autoMapperConfig.CreateMapper());
            #endregion
            #region Adding Swagger
            // https://docs.microsoft.com/en-us/aspnet/core/tutorials/web-api-versioning?view=aspnetcore-6.0                           
            services.AddApiVersioning(options =>
            {
                options.AssumeDefaultVersionWhenUnspecified = true;
                options.DefaultApiVersion = new ApiVersion(1, 0);
                // Adds response headers listing the supported and deprecated API versions.
                options.ReportApiVersions = true;
            });

            services.AddVersionedApiExplorer(options =>
            {
                // These group names name the Swagger documents and feed the endpoint URLs built in
                // Configure; substitution replaces the {version:apiVersion} route segment with the
                // concrete version in documented paths.
                options.GroupNameFormat = "'v'VVV";
                options.SubstituteApiVersionInUrl = true;
            });
            services.AddSwaggerGen();
            // Registered as an options configurator, ConfigureSwaggerOptions is applied whenever
            // SwaggerGenOptions are built.
            services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
            #endregion
        }
        #endregion

        #region Configure Method
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IApiVersionDescriptionProvider provider)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside Development, an unhandled exception re-executes the request at
                // /Home/Error, and HSTS headers tell browsers to keep using HTTPS.
                app.UseExceptionHandler("/Home/Error");
                app.UseHsts();
            }

            app.UseSwagger();

            app.UseSwaggerUI(config =>
            {
                foreach (var description in provider.ApiVersionDescriptions)
                {
                    // Each discovered version adds one UI entry whose URL matches the document
                    // Swashbuckle serves for that group name; the title upper-cases the group
                    // name.
                    config.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", $"PQ-Complaint-API's {description.GroupName.ToUpperInvariant()}");
                }
                config.RoutePrefix = "swagger";
            });

            app.UseHttpsRedirection();
            app.UseStaticFiles();
            // The AllowAllOrigins policy runs before authentication and authorization, so a
            // preflight is answered with its CORS headers before either can reject it.
            // UseAuthentication sits before UseRouting, so it runs without endpoint metadata;
            // authorization still runs after routing, as endpoint attributes require.
            app.UseCors("AllowAllOrigins");
            app.UseAuthentication();
            app.UseRouting();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// All four checks are on, so a token must match Jwt:Issuer and Jwt:Audience, be unexpired
        /// and be signed with the UTF-8 bytes of Jwt:Key; a missing Jwt:Key makes GetBytes throw
        /// when these options are built.
        /// </summary>
        private void ConfigureJwtBearer(JwtBearerOptions options)
        {
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                ValidIssuer = Configuration["Jwt:Issuer"],
                ValidAudience = Configuration["Jwt:Audience"],
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration["Jwt:Key"]))
            };
        }

        /// <summary>
        /// Registers PQComplaintDbContext on the DefaultConnection string: SQL Server, or MariaDB
        /// when DatabaseProvider is "MariaDB". One context serves each request; it owns its
        /// connection and closes it when the request ends.
        /// </summary>
        private void ConfigureDbContext(DbContextOptionsBuilder options)
        {
            string connectionString = Configuration.GetConnectionString("DefaultConnection");
            // The comparison is exact and case-sensitive: "MariaDB" selects MariaDB, while
            // "mariadb", another value or no setting falls through to SQL Server.
            if (Configuration["DatabaseProvider"] == "MariaDB")
            {
                // The server version is given rather than detected, so no connection is opened to
                // probe the server here; schema names on mapped tables are ignored.
                options.UseMySql(connectionString, new MariaDbServerVersion(new Version(10, 11)), mySql => mySql.SchemaBehavior(MySqlSchemaBehavior.Ignore));
            }
            else
            {
                options.UseSqlServer(connectionString);
            }
        }
        #endregion
    }
}
