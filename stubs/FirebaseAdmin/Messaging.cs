// Stand-in for FirebaseAdmin.Messaging and for FCM, which can't be reached here: each message
// handed to it is appended, one JSON line per token, to fcm-outbox.jsonl in the working
// directory, and counted as sent.
using System.Text.Json;

namespace FirebaseAdmin.Messaging
{
    public sealed class Notification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public sealed class MulticastMessage
    {
        public IReadOnlyList<string> Tokens { get; set; }
        public Notification Notification { get; set; }
        public IReadOnlyDictionary<string, string> Data { get; set; }
    }

    public sealed class BatchResponse
    {
        public int SuccessCount { get; init; }
        public int FailureCount { get; init; }
    }

    public sealed class FirebaseMessaging
    {
        public const string OutboxFile = "fcm-outbox.jsonl";
        private static readonly object OutboxLock = new object();
        private static readonly FirebaseMessaging Instance = new FirebaseMessaging();

        /// <summary>Null until the default FirebaseApp has been created.</summary>
        public static FirebaseMessaging DefaultInstance => FirebaseApp.DefaultInstance == null ? null : Instance;

        public Task<BatchResponse> SendEachForMulticastAsync(MulticastMessage message)
        {
            if (message?.Tokens == null || message.Tokens.Count == 0)
            {
                throw new ArgumentException("MulticastMessage must name at least one token.", nameof(message));
            }
            var lines = message.Tokens.Select(token => JsonSerializer.Serialize(new
            {
                token,
                title = message.Notification?.Title,
                body = message.Notification?.Body,
                data = message.Data
            }));
            lock (OutboxLock)
            {
                File.AppendAllLines(OutboxFile, lines);
            }
            return Task.FromResult(new BatchResponse { SuccessCount = message.Tokens.Count, FailureCount = 0 });
        }
    }
}
