/*
 * Declares asynchronous token generation from a code, and validation of an APPUser request.
 */
using PQComplaintBL.Services;
using System.Threading.Tasks;

namespace PQComplaintBL.Interfaces
{
    public interface IAuthTokenService
    {
        Task<TokenResponse> GenerateToken(string tokenCode);
        Task<UserValidationResponse> ValidateUser(APPUser request);
    }
}
