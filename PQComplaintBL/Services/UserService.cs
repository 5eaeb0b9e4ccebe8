/*
 * Changes a staff user's stored password. It loads the USER row by ID, replaces the password with
 * AuthTokenService.ComputeHash of the user ID and the new password, stamps both change timestamps
 * with local time, and saves through the context. An unknown user gives "404" and any exception
 * gives "500", each returned as a SimpleResponse rather than thrown.
 */
using Microsoft.EntityFrameworkCore;
using PQComplaintBL.DBModels;
using PQComplaintBL.Interfaces;

namespace PQComplaintBL.Services
{
    /// <summary>
    /// Changes a staff user's password in the USER table through the context's Users set.
    /// </summary>
    public class UserService : IUserService
    {
        public readonly PQComplaintDbContext _dbContext;

        public UserService(PQComplaintDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        #region ChangeUserPasswordAsync
        public async Task<SimpleResponse> ChangeUserPasswordAsync(ForgetPasswordRequest request)
        {
            var response = new SimpleResponse();

            try
            {
                User user = await _dbContext.Users.FirstOrDefaultAsync(u => u.USER_ID == request.UserId);
                if (user == null)
                {
                    response.responseCode = "404";
                    response.responseMessage = "User not found.";
                    return response;
                }

                // The same hash that the login procedure compares, keyed by the user ID.
                user.PASSWORD = AuthTokenService.ComputeHash(request.UserId, request.NewPassword);
                // One formatted local time is written to both columns, which take strings in this
                // layout, so the two stamps match exactly.
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                user.PASSWORD_CHANGE_DATE = now;
                user.LAST_MODIFICATION_DATETIME = now;
                // The entity came from a tracked query, so setting its properties is enough for
                // SaveChangesAsync to write the UPDATE; the save commits at once and does not go
                // through UnitOfWork.
                await _dbContext.SaveChangesAsync();

                response.responseCode = "200";
                response.responseMessage = "Password changed successfully.";
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }
        #endregion
    }

    public class ForgetPasswordRequest
    {
        public string UserId { get; set; }
        public string NewPassword { get; set; }
    }
}
