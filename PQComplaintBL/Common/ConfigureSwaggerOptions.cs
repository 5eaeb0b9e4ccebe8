/*
 * Builds the Swagger generation settings when the options system creates SwaggerGenOptions. It
 * adds one document for each API version that the injected provider reports, plus a Bearer scheme
 * that applies to every operation.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;


namespace PQComplaintBL.Common
{
    public class ConfigureSwaggerOptions : IConfigureOptions<SwaggerGenOptions>
    {
        private readonly IApiVersionDescriptionProvider _provider;

        public ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider)
            => _provider = provider;

        public void Configure(SwaggerGenOptions options)
        {
            // GroupName becomes the document name. For example, a description with GroupName v1
            // and version 1.0 gives a document v1 whose title ends in v1.0.
            foreach (var description in _provider.ApiVersionDescriptions)
            {
                options.SwaggerDoc(description.GroupName, new OpenApiInfo
                {
                    Title = $"RALNOLIO-Complaint API v{description.ApiVersion}",
                    Version = description.ApiVersion.ToString(),
                    Description = "Versioned RALNOLIO-Complaint API"
                });
            }
            // Add security definition
            options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                Description = "JWT Authorization header using the Bearer scheme. \r\n\r\n Enter 'Bearer' [space] and then your token in the text input below.\r\n\r\nExample: \"Bearer 12345abcdef\"",
                Name = "Authorization",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.ApiKey,
                Scheme = "Bearer",
                BearerFormat = "JWT"
            });

            // The reference Id must match the name passed to AddSecurityDefinition, or the
            // requirement points at no scheme. The empty array means no scopes. Because the scheme
            // is ApiKey in the Authorization header, the UI sends the typed text unchanged, which
            // is why users must type the Bearer prefix themselves.
            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    Array.Empty<string>()
                }
            });
        }
    }
}
