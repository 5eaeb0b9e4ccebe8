/*
 * Contract for complaint work: listing statuses, reading one complaint by ID, updating a complaint
 * for a user with an optional allocated user, listing complaints of each category for a user,
 * adding remarks, and reading the IBC and work-code lists.
 */
using PQComplaintBL.Services;
using System.Threading.Tasks;

namespace PQComplaintBL.Interfaces
{
    public interface IComplaintManagementService
    {
        Task<ComplaintStatusResponse> GetComplaintStatusesAsync();
        Task<ComplaintDetailRawResponse> GetComplaintDetailByIdAsync(int complaintId);
        Task<SimpleResponse> UpdateComplaintAsync(int complaintId, string userId, string? allocatedUserId = null);
        Task<ComplaintResponse> GetElectricityComplaintAsync(string userId);
        Task<ComplaintResponse> GetBillingComplaintAsync(string userId);
        Task<ComplaintResponse> GetNewConnectionComplaintAsync(string userId);
        Task<ComplaintResponse> GetNetMeteringComplaintAsync(string userId);
        Task<ComplaintResponse> GetSpeekupComplaintAsync(string userId);
        Task<ComplaintResponse> GetSafetyHazardComplaintAsync(string userId);
        Task<SimpleResponse> InsertComplaintRemarkAsync(InsertComplaintRemarkRequest request);
        Task<IBCResponse> GetAllIBCsAsync();
        Task<workCodeResponse> GetAllWorkCode();
        /// <summary>
        /// Returns the same ComplaintResponse type as the lists for each category.
        /// </summary>
        Task<ComplaintResponse> GetUsersByPermissionExcludingComplaintUserAsync(int complaintId, string permissionId);
    }
}
