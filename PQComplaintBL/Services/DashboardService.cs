/*
 * Runs one of several dashboard stored procedures and returns every row it produces as a
 * column-name-to-value dictionary inside a response object. The five parameterless summaries and
 * the date-range report all go through RunProcedureAsync. It reads the procedure name from
 * configuration under StoredProcedures: plus the name it is given, lets an optional callback add
 * parameters, then fills data row by row. Any exception is turned into a "500" response with empty
 * data instead of propagating, including a bad date thrown inside the parameter callback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using PQComplaintBL.DBModels;
using PQComplaintBL.Interfaces;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace PQComplaintBL.Services
{
    /// <summary>
    /// Dashboard summaries: each method runs the procedure that StoredProcedures:&lt;method name
    /// without Async&gt; names and returns its rows, keyed by column name, in data.
    /// </summary>
    public class DashboardService : IDashboardService
    {
        public IConfiguration Configuration { get; }
        public readonly PQComplaintDbContext _dbContext;

        public DashboardService(IConfiguration configuration, PQComplaintDbContext dbContext)
        {
            Configuration = configuration;
            _dbContext = dbContext;
        }

        #region Summaries
        public Task<ResponseWrapper> GetComplaintYearlySummaryAsync() => RunProcedureAsync<ResponseWrapper>("GetComplaintYearlySummary");

        public Task<ResponseWrapper> GetComplaintQuerySummaryAsync() => RunProcedureAsync<ResponseWrapper>("GetComplaintQuerySummary");

        public Task<ComplaintICEFeedbackResponse> GetComplaintICEFeedbackSummaryAsync() => RunProcedureAsync<ComplaintICEFeedbackResponse>("GetComplaintICEFeedbackSummary");

        public Task<AgentPerformanceDashboardResponse> GetComplaintAgentPerformanceAsync() => RunProcedureAsync<AgentPerformanceDashboardResponse>("GetComplaintAgentPerformance");

        public Task<ResponseWrapper> GetComplaintSummaryBySubcategoryAsync() => RunProcedureAsync<ResponseWrapper>("GetComplaintSummaryBySubcategory");

        /// <summary>
        /// fromDate and toDate are yyyy-MM-dd; a malformed date is reported as "500".
        /// </summary>
        public Task<ResponseWrapper> GetComplaintDashboardReportAsync(string fromDate, string toDate, string reportType) =>
            RunProcedureAsync<ResponseWrapper>("GetComplaintDashboardReport", command =>
            {
                // ParseExact runs inside the callback, which RunProcedureAsync invokes inside its
                // try block. A value such as "yesterday" or a day-first date therefore throws a
                // FormatException, which comes back as responseCode "500" with the exception
                // message.
                AddParameter(command, "@fromDate", DateTime.ParseExact(fromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                AddParameter(command, "@toDate", DateTime.ParseExact(toDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                AddParameter(command, "@reportType", reportType);
            });
        #endregion

        #region Private Methods
        /// <summary>
        /// The constraint lets the same row-reading code fill ResponseWrapper or either of its
        /// empty subclasses; the subclass changes only the returned type, not the data.
        /// </summary>
        private async Task<T> RunProcedureAsync<T>(string procedure, Action<DbCommand> addParameters = null) where T : ResponseWrapper, new()
        {
            T response = new T();

            try
            {
                // This is the connection the EF context already holds, so no using block wraps it;
                // opening it through Database.OpenConnectionAsync keeps the context aware of its
                // state.
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        // The key is built from the name passed in, e.g.
                        // "GetComplaintQuerySummary" reads
                        // StoredProcedures:GetComplaintQuerySummary.
                        command.CommandText = Configuration["StoredProcedures:" + procedure];
                        command.CommandType = CommandType.StoredProcedure;
                        addParameters?.Invoke(command);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    // DBNull becomes null so the serializer writes JSON null. Two
                                    // columns with the same name in one result set share one key,
                                    // and the later column wins because the indexer overwrites.
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                // Only the first result set is read; each of its rows becomes one
                                // dictionary in data.
                                response.data.Add(row);
                            }
                        }
                    }
                }

                response.responseCode = "200";
                response.responseMessage = "Dashboard data retrieved successfully.";
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
                // data is replaced so that rows read before the failure are not returned alongside
                // an error code.
                response.data = new List<Dictionary<string, object>>();
            }

            return response;
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.Value = value;
            command.Parameters.Add(param);
        }
        #endregion
    }

    public class ResponseWrapper
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        /// <summary>
        /// data starts as an empty list so RunProcedureAsync can call Add on it straight after new
        /// T().
        /// </summary>
        public List<Dictionary<string, object>> data { get; set; } = new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// Adds no members; it only gives the ICE feedback summary a response type of its own.
    /// </summary>
    public class ComplaintICEFeedbackResponse : ResponseWrapper
    {
    }

    public class AgentPerformanceDashboardResponse : ResponseWrapper
    {
    }
}
