using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PQComplaintBL.Interfaces;
using PQComplaintBL.Services;

namespace PQComplaintBL.Common
{
    public static class ServiceRegistration
    {
        /// <summary>
        /// Extension method called at startup. The configuration argument is accepted but is not
        /// read here.
        /// </summary>
        public static void AddSharedInfrastructure(this IServiceCollection services, IConfiguration _config)
        {
            #region Services
            // Every service is transient, so each resolution gets a new instance; the services of
            // one request share that request's DbContext, which Startup registers.
            services.AddTransient<IUnitOfWork, UnitOfWork>();
            services.AddTransient<IAuthTokenService, AuthTokenService>();
            services.AddTransient<IComplaintManagementService, ComplaintManagementService>();
            services.AddTransient<IDashboardService, DashboardService>();
            services.AddTransient<IUserService, UserService>();
            services.AddTransient<IPushNotificationService, PushNotificationService>();
            #endregion

        }
    }
}
