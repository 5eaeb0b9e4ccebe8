/*
 * Contract for the dashboard summaries and the agent performance data.
 */
using PQComplaintBL.Services;
using System.Threading.Tasks;

namespace PQComplaintBL.Interfaces
{
    public interface IDashboardService
    {
        Task<ResponseWrapper> GetComplaintYearlySummaryAsync();
        Task<ResponseWrapper> GetComplaintQuerySummaryAsync();
        Task<ComplaintICEFeedbackResponse> GetComplaintICEFeedbackSummaryAsync();
        Task<AgentPerformanceDashboardResponse> GetComplaintAgentPerformanceAsync();
        Task<ResponseWrapper> GetComplaintSummaryBySubcategoryAsync();
        /// <summary>
        /// The dates come in as strings, so the implementation must parse and check them.
        /// </summary>
        Task<ResponseWrapper> GetComplaintDashboardReportAsync(string fromDate, string toDate, string reportType);
    }
}
