/*
 * Request and response shapes for ValidateUser: submitted credentials, and a result with profile
 * fields and grouped permissions.
 */
using System.Collections.Generic;

namespace PQComplaintBL.Services
{
    public class APPUser
    {
        public string Id { get; set; }
        public string Password { get; set; }
    }

    public class UserValidationResponse
    {
        public bool IsSuccessful { get; set; }
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        public string UserId { get; set; }
        public string RoleId { get; set; }
        public string DomainGroup { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Starts as an empty dictionary rather than null; keys are parent ids and values are
        /// permission ids.
        /// </summary>
        public Dictionary<string,List<string>> Permissions { get; set; } = new Dictionary<string, List<string>>();
    }
}
