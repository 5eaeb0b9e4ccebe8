// Stand-in for the FirebaseAdmin package (not served by NuGet here): only the members that
// PushNotificationService calls. See Messaging.cs for what stands in for FCM.
using Google.Apis.Auth.OAuth2;

namespace FirebaseAdmin
{
    public sealed class AppOptions
    {
        public GoogleCredential Credential { get; set; }
    }

    public sealed class FirebaseApp
    {
        private static readonly object AppLock = new object();

        private FirebaseApp(AppOptions options) => Options = options;

        public AppOptions Options { get; }

        public static FirebaseApp DefaultInstance { get; private set; }

        /// <summary>Creates the default app; a second default app is refused, as the real one does.</summary>
        public static FirebaseApp Create(AppOptions options)
        {
            if (options?.Credential == null)
            {
                throw new ArgumentException("Credential is required.", nameof(options));
            }
            lock (AppLock)
            {
                if (DefaultInstance != null)
                {
                    throw new ArgumentException("The default FirebaseApp already exists.");
                }
                return DefaultInstance = new FirebaseApp(options);
            }
        }
    }
}
