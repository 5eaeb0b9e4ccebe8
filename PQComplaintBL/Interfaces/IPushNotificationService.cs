/*
 * Contract for sending a notification with a data payload to device tokens, reading an employee's
 * tokens, and a synchronous Firebase initialization.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PQComplaintBL.Interfaces
{
    public interface IPushNotificationService
    {
        Task<string> SendNotificationAsync(string[] tokens, string title, string body, Dictionary<string, string> data);
        Task<string[]> GetDeviceToken(string employeeID);
        void InitializeFirebase();
    }
}
