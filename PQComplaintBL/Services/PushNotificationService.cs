/*
 * Sends push notifications through Firebase in three steps that callers chain. GetDeviceToken
 * reads the tokens that a configured stored procedure returns for an employee. InitializeFirebase
 * makes sure the process-wide default Firebase app exists, and SendNotificationAsync sends one
 * multicast message to the tokens and summarises the counts. SendNotificationAsync goes through
 * FirebaseMessaging.DefaultInstance, so InitializeFirebase must have run earlier in the process.
 */
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using PQComplaintBL.DBModels;
using PQComplaintBL.Interfaces;
using System.Data;
using System.Data.Common;

namespace PQComplaintBL.Services
{
    /// <summary>
    /// Looks up an employee's device tokens and sends push notifications to them through Firebase.
    /// </summary>
    public class PushNotificationService : IPushNotificationService
    {
        /// <summary>
        /// Static, so calls through different instances of this service still serialize the
        /// check-and-create on the process-wide default app.
        /// </summary>
        private static readonly object FirebaseLock = new object();

        public IConfiguration Configuration { get; }
        public readonly PQComplaintDbContext _dbContext;

        public PushNotificationService(IConfiguration configuration, PQComplaintDbContext dbContext)
        {
            Configuration = configuration;
            _dbContext = dbContext;
        }

        #region GetDeviceToken
        /// <summary>
        /// Returns an empty array when the procedure yields no rows. Unlike the dashboard methods,
        /// database exceptions are not caught here and reach the caller.
        /// </summary>
        public async Task<string[]> GetDeviceToken(string employeeID)
        {
            var tokens = new List<string>();

            DbConnection connection = _dbContext.Database.GetDbConnection();
            {
                await _dbContext.Database.OpenConnectionAsync();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = Configuration["StoredProcedures:GetDeviceToken"];
                    command.CommandType = CommandType.StoredProcedure;

                    var param = command.CreateParameter();
                    param.ParameterName = "@employeeID";
                    param.Value = employeeID;
                    command.Parameters.Add(param);

                    using (DbDataReader reader = await command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            // Every row must carry a deviceToken column, or the indexer throws. A
                            // DBNull value becomes an empty string through ToString.
                            tokens.Add(reader["deviceToken"].ToString());
                        }
                    }
                }
            }

            return tokens.ToArray();
        }
        #endregion

        #region InitializeFirebase
        public void InitializeFirebase()
        {
            // The default app is created once per process, from the service-account file that
            // Firebase:CredentialPath names.
            lock (FirebaseLock)
            {
                // FirebaseApp.Create refuses a second default app, so this check, made inside the
                // lock, is what lets InitializeFirebase be called repeatedly.
                if (FirebaseApp.DefaultInstance == null)
                {
                    FirebaseApp.Create(new AppOptions
                    {
                        Credential = CredentialFactory.FromFile<ServiceAccountCredential>(Configuration["Firebase:CredentialPath"]).ToGoogleCredential()
                    });
                }
            }
        }
        #endregion

        #region SendNotificationAsync
        /// <summary>
        /// tokens must hold at least one entry; an empty array makes the send throw instead of
        /// reporting zero sent.
        /// </summary>
        public async Task<string> SendNotificationAsync(string[] tokens, string title, string body, Dictionary<string, string> data)
        {
            var message = new MulticastMessage
            {
                Tokens = tokens,
                Notification = new Notification
                {
                    Title = title,
                    Body = body
                },
                Data = data
            };

            BatchResponse response = await FirebaseMessaging.DefaultInstance.SendEachForMulticastAsync(message);
            // The result is one sentence. For example, three tokens with one rejected gives "2
            // messages were sent successfully, 1 failed."; the per-token errors in the response
            // are not passed back.
            return $"{response.SuccessCount} messages were sent successfully, {response.FailureCount} failed.";
        }
        #endregion
    }
}
