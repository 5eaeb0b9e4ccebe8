/*
 * Contract for changing a user's password from a ForgetPasswordRequest.
 */
using PQComplaintBL.Services;
using System.Threading.Tasks;

namespace PQComplaintBL.Interfaces
{
    public interface IUserService
    {
        Task<SimpleResponse> ChangeUserPasswordAsync(ForgetPasswordRequest request);
    }
}
