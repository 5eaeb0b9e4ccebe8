/*
 * Configures the global Serilog logger from appsettings.json, then builds and runs the web host
 * with Startup, logging any startup exception as fatal.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using PQComplaintAPI.Common;
using Serilog;
using System;

namespace PQComplaintAPI
{
    public class Program
    {
        #region Main Method
        public static void Main(string[] args)
        {
            // The file is required and read outside the try, so if it is missing the exception
            // escapes Main without a fatal log entry.
            IConfiguration configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
            try
            {
                CreateHostBuilder(args).Build().Run();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "The Application failed to start Correctly!");
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
            .UseSerilog()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                });
        #endregion
    }
}
