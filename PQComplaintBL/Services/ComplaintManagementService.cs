/*
 * Runs stored procedures for a complaint system and turns their output into response objects that
 * carry a string code and message. Each method gets the connection from the injected EF Core
 * DbContext and opens it. It then builds a stored-procedure command whose name it reads from
 * configuration under the StoredProcedures section, and adds any parameters. Finally it either
 * copies result rows into column-name dictionaries or executes the command without reading rows.
 * Every method catches exceptions and reports them as "500" with the exception's message. "200",
 * "01" and "404" mark success, an empty result and an unknown user. The classes after the service
 * are the request and response shapes these methods fill.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using PQComplaintBL.DBModels;
using PQComplaintBL.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;


namespace PQComplaintBL.Services
{
    /// <summary>
    /// The service's only fields are its two injected dependencies. Each method builds a fresh
    /// command and a fresh response, so no rows read in one call carry into the next. The database
    /// connection itself does stay open between calls.
    /// </summary>
    public class ComplaintManagementService : IComplaintManagementService
    {
        /// <summary>
        /// Supplies the stored procedure names. Every method looks up its key at call time, so a
        /// missing key shows up only when that method runs, as a null command text.
        /// </summary>
        public IConfiguration Configuration { get; }
        /// <summary>
        /// Every method opens this context's connection and runs its command on it, and the class
        /// never closes it. The connection therefore lives as long as the context that was passed
        /// in, so calls on one service instance share one connection.
        /// </summary>
        public readonly PQComplaintDbContext _dbContext;

        /// <summary>
        /// Both dependencies are stored as given, without null checks. A null context or
        /// configuration would first fail inside a method's try block and come back as a "500"
        /// response rather than as a thrown exception.
        /// </summary>
        public ComplaintManagementService(IConfiguration configuration, PQComplaintDbContext dbContext)
        {
            Configuration = configuration;
            _dbContext = dbContext;
        }


        /// <summary>
        /// Returns the rows of the status procedure's first result set as a list of column-name
        /// dictionaries. No parameters are sent.
        /// </summary>
        public async Task<ComplaintStatusResponse> GetComplaintStatusesAsync()
        {
            // Starts as a failure, so execution must reach the end of the try block to report
            // success. The statuses list is already empty from the class's property initializer.
            ComplaintStatusResponse response = new ComplaintStatusResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                // The connection belongs to the DbContext, which opens it here (or keeps it open
                // from an earlier call) and closes it when the context is disposed; it is not
                // disposed here, so later calls on the same context can use it too.
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    // The command is disposed after the reader nested inside it, so both are
                    // released before the method returns and the shared connection is free for the
                    // next command.
                    using (DbCommand command = connection.CreateCommand())
                    {
                        // The procedure name comes from configuration, so this method can be
                        // pointed at another procedure without a code change.
                        command.CommandText = Configuration["StoredProcedures:GetComplaintStatuses"];
                        // With StoredProcedure, the command text holds only the procedure's name,
                        // and the provider builds the call with the added parameters.
                        command.CommandType = CommandType.StoredProcedure;

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            // ReadAsync returns false at the end of the first result set. Any
                            // further result sets the procedure returns are not read by this loop.
                            while (await reader.ReadAsync())
                            {
                                // Builds one dictionary per row, keyed by column name. A row with
                                // Id = 4 and Name NULL becomes { Id: 4, Name: null }, because
                                // database nulls are stored as C# null rather than DBNull, so
                                // callers can test them with == null.
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    // Assigning through the indexer means that when two columns
                                    // share a name, the later column's value overwrites the
                                    // earlier one instead of throwing as Dictionary.Add would.
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.statuses.Add(row);
                            }
                        }
                    }
                }

                // Reached only if the reader finished without throwing. An empty result still
                // counts as success here, with an empty statuses list.
                response.responseCode = "200";
                response.responseMessage = "Statuses fetched successfully.";
            }
            catch (Exception ex)
            {
                // Rows already added before the failure remain in statuses; only the code and
                // message change.
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Reads up to four result sets from one procedure call: the complaint itself, then its
        /// documents, remarks and feedback, in that fixed order. The complaint id is the only
        /// input.
        /// </summary>
        public async Task<ComplaintDetailRawResponse> GetComplaintDetailByIdAsync(int complaintId)
        {
            // Every list starts empty and complaint starts null, so a response returned from the
            // catch block still has collections the caller can enumerate.
            var response = new ComplaintDetailRawResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong",
                complaint = null,
                documents = new List<Dictionary<string, object>>(),
                remarks = new List<Dictionary<string, object>>(),
                feedback = new List<Dictionary<string, object>>()
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetComplaintDetail"];
                        command.CommandType = CommandType.StoredProcedure;

                        // The parameter name must match the procedure's declared parameter. This
                        // holds for every named parameter in this class, since procedures are
                        // called by name with these parameters.
                        var param = command.CreateParameter();
                        param.ParameterName = "@complaintID";
                        param.Value = complaintId;
                        command.Parameters.Add(param);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            // The complaint row is gathered into a list even though at most one is
                            // kept, so the code can test for an empty first set with Any further
                            // down.
                            var complaintList = new List<Dictionary<string, object>>();
                            var documentsList = new List<Dictionary<string, object>>();
                            var remarksList = new List<Dictionary<string, object>>();
                            var feedbackList = new List<Dictionary<string, object>>();

                            // Result set 1: Complaint details
                            if (await reader.ReadAsync())
                            {
                                // Only the first row of the first result set is read. The
                                // NextResultAsync call below moves past any further rows of that
                                // set without reading them.
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                complaintList.Add(row);
                            }

                            // Result set 2: Documents
                            if (await reader.NextResultAsync())
                            {
                                // Reached only if the procedure produced a second result set;
                                // otherwise documentsList stays empty. Result sets are read by
                                // position, not by name, so the order of these three blocks must
                                // match the order in which the procedure returns them.
                                while (await reader.ReadAsync())
                                {
                                    var row = new Dictionary<string, object>();
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    }
                                    documentsList.Add(row);
                                }
                            }

                            // Result set 3: Remarks
                            if (await reader.NextResultAsync())
                            {
                                // Remarks rows are kept in the order the reader supplies them; no
                                // sorting is applied here.
                                while (await reader.ReadAsync())
                                {
                                    var row = new Dictionary<string, object>();
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    }
                                    remarksList.Add(row);
                                }
                            }

                            // Result set 4: Feedback
                            if (await reader.NextResultAsync())
                            {
                                // If the procedure returns more than four result sets, the extra
                                // ones are left unread and are discarded when the reader is
                                // disposed.
                                while (await reader.ReadAsync())
                                {
                                    var row = new Dictionary<string, object>();
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    }
                                    feedbackList.Add(row);
                                }
                            }

                            // The code and message depend only on the first result set. For
                            // example, an empty complaint set followed by two document rows gives
                            // "01" and "No complaint found with this ID.". Yet documents still
                            // holds both rows, because the lists are assigned whatever the code
                            // is.
                            response.responseCode = complaintList.Any() ? "200" : "01";
                            response.responseMessage = complaintList.Any()
                                ? "Complaint details retrieved successfully."
                                : "No complaint found with this ID.";
                            // FirstOrDefault gives null when the complaint set was empty, which
                            // matches the "01" code set above.
                            response.complaint = complaintList.FirstOrDefault();
                            response.documents = documentsList;
                            response.remarks = remarksList;
                            response.feedback = feedbackList;

                            // The response is returned inside the using blocks, so the reader
                            // and command are disposed after the values are copied out.
                            return response;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown while reading leaves the collections at their initial empty
                // values, because the local lists are copied into the response only after all four
                // sets have been read.
                response.responseCode = "500";
                response.responseMessage = "An error occurred while fetching complaint: " + ex.Message;
                return response;
            }
        }


        /// <summary>
        /// Runs the update procedure for one complaint on behalf of userId and can reassign the
        /// complaint. No rows are read, and the affected-row count is not checked. An update that
        /// changes nothing therefore still reports "200" as long as the call does not throw.
        /// </summary>
        public async Task<SimpleResponse> UpdateComplaintAsync(int complaintId, string userId, string allocatedUserId = null)
        {
            // Has no default code or message. Both the success path and the catch block set them.
            SimpleResponse response = new SimpleResponse();

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:UpdateComplaint"];
                        command.CommandType = CommandType.StoredProcedure;

                        var complaintIdParam = command.CreateParameter();
                        complaintIdParam.ParameterName = "@complaintID";
                        complaintIdParam.Value = complaintId;
                        command.Parameters.Add(complaintIdParam);

                        var userIdParam = command.CreateParameter();
                        userIdParam.ParameterName = "@userID";
                        // userId is sent as given. Unlike the allocation parameter, an empty
                        // string here is not turned into DBNull.
                        userIdParam.Value = userId;
                        command.Parameters.Add(userIdParam);

                        // The allocation parameter is always sent. Null and "" are treated alike
                        // and go as DBNull, which the procedure reads as no reassignment.
                        var allocatedUserIdParam = command.CreateParameter();
                        allocatedUserIdParam.ParameterName = "@allocatedUserID";
                        allocatedUserIdParam.Value = string.IsNullOrEmpty(allocatedUserId) ? DBNull.Value : allocatedUserId;
                        command.Parameters.Add(allocatedUserIdParam);

                        // The return value of ExecuteNonQueryAsync is discarded, so success here
                        // only means that no exception was raised.
                        await command.ExecuteNonQueryAsync();
                    }
                }

                response.responseCode = "200";
                response.responseMessage = "Complaint updated successfully.";
            }
            catch (Exception ex)
            {
                // A failure to open the connection and an error raised by the procedure both end
                // up here as "500" with the exception's message.
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }



        /// <summary>
        /// Lists the electricity complaints for one user. The code treats a row whose
        /// responseMessage column equals "User not found" as the sign of an unknown user, and it
        /// checks every row for that value before copying it.
        /// </summary>
        public async Task<ComplaintResponse> GetElectricityComplaintAsync(string userId)
        {
            // Every path below replaces these defaults: the three status branches, the early "404"
            // return and the catch block. So this code and message never reach the caller
            // unchanged.
            ComplaintResponse response = new ComplaintResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetElectricityComplaint"];
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@userID";
                        param.Value = userId;
                        command.Parameters.Add(param);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            // Set to true when the first row is read. Together with FieldCount, it
                            // separates a result set with no rows from having no result set at
                            // all.
                            bool hasRows = false;

                            while (await reader.ReadAsync())
                            {
                                hasRows = true;

                                // Reading the column by name needs a responseMessage column in the
                                // result. If that lookup throws, the exception is caught below and
                                // reported as "500". A database NULL in the column converts to an
                                // empty string, which does not match.
                                if (reader["responseMessage"]?.ToString() == "User not found")
                                {
                                    response.responseCode = "404";
                                    response.responseMessage = "User not found in the system.";
                                    // Returning here disposes the reader and the command through
                                    // the using blocks. Rows added before this one stay in
                                    // complaints, but the code sent back is "404".
                                    return response;
                                }

                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.complaints.Add(row);
                            }

                            // A result with no rows is "01", no complaints. Only a call that
                            // returns no result at all is reported as "500".
                            if (hasRows && response.complaints.Any())
                            {
                                response.responseCode = "200";
                                response.responseMessage = "Complaints retrieved successfully.";
                            }
                            else if (reader.FieldCount > 0)
                            {
                                response.responseCode = "01";
                                response.responseMessage = "No complaints found.";
                            }
                            else
                            {
                                // FieldCount is 0 here only when the reader has no result set to
                                // describe, for example when the procedure ends without selecting
                                // anything.
                                response.responseCode = "500";
                                response.responseMessage = "Unexpected error: no result returned.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }





        /// <summary>
        /// Follows the same flow as GetElectricityComplaintAsync and differs only in the
        /// configuration key. A change to the not-found check or to the status rules has to be
        /// repeated in each of these per-category methods.
        /// </summary>
        public async Task<ComplaintResponse> GetBillingComplaintAsync(string userId)
        {
            ComplaintResponse response = new ComplaintResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        // The GetBillingComplaint key selects the procedure, and userID is its
                        // only parameter.
                        command.CommandText = Configuration["StoredProcedures:GetBillingComplaint"];
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@userID";
                        param.Value = userId;
                        command.Parameters.Add(param);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            bool hasRows = false;

                            while (await reader.ReadAsync())
                            {
                                hasRows = true;

                                // The comparison is exact and case-sensitive. A different casing
                                // or extra spaces from the procedure would not trigger "404", and
                                // that row would be returned as a complaint.
                                if (reader["responseMessage"]?.ToString() == "User not found")
                                {
                                    response.responseCode = "404";
                                    response.responseMessage = "User not found in the system.";
                                    return response;
                                }

                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.complaints.Add(row);
                            }

                            // For example, a result set with columns but no rows leaves hasRows
                            // false with FieldCount above zero, which gives "01". Three ordinary
                            // rows give "200" and three dictionaries in complaints.
                            if (hasRows && response.complaints.Any())
                            {
                                response.responseCode = "200";
                                response.responseMessage = "Complaints retrieved successfully.";
                            }
                            else if (reader.FieldCount > 0)
                            {
                                response.responseCode = "01";
                                response.responseMessage = "No complaints found.";
                            }
                            else
                            {
                                response.responseCode = "500";
                                response.responseMessage = "Unexpected error: no result returned.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }


        /// <summary>
        /// Another per-category list with the same reading and status logic, driven by the
        /// GetNewConnectionComplaint key.
        /// </summary>
        public async Task<ComplaintResponse> GetNewConnectionComplaintAsync(string userId)
        {
            ComplaintResponse response = new ComplaintResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetNewConnectionComplaint"];
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@userID";
                        param.Value = userId;
                        command.Parameters.Add(param);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            bool hasRows = false;

                            while (await reader.ReadAsync())
                            {
                                hasRows = true;

                                // An unknown user comes back with an empty complaints list only
                                // when the not-found row is the first row read. A later match
                                // keeps the rows read before it.
                                if (reader["responseMessage"]?.ToString() == "User not found")
                                {
                                    response.responseCode = "404";
                                    response.responseMessage = "User not found in the system.";
                                    return response;
                                }

                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.complaints.Add(row);
                            }

                            if (hasRows && response.complaints.Any())
                            {
                                response.responseCode = "200";
                                response.responseMessage = "Complaints retrieved successfully.";
                            }
                            else if (reader.FieldCount > 0)
                            {
                                response.responseCode = "01";
                                response.responseMessage = "No complaints found.";
                            }
                            else
                            {
                                response.responseCode = "500";
                                response.responseMessage = "Unexpected error: no result returned.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }


        /// <summary>
        /// Another per-category list with the same reading and status logic, driven by the
        /// GetNetMeteringComplaint key.
        /// </summary>
        public async Task<ComplaintResponse> GetNetMeteringComplaintAsync(string userId)
        {
            ComplaintResponse response = new ComplaintResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetNetMeteringComplaint"];
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@userID";
                        param.Value = userId;
                        command.Parameters.Add(param);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            // After the loop, hasRows is true exactly when at least one row was
                            // added. The only way to leave the loop after setting it without
                            // adding a row is the "404" return.
                            bool hasRows = false;

                            while (await reader.ReadAsync())
                            {
                                hasRows = true;

                                if (reader["responseMessage"]?.ToString() == "User not found")
                                {
                                    response.responseCode = "404";
                                    response.responseMessage = "User not found in the system.";
                                    return response;
                                }

                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.complaints.Add(row);
                            }

                            if (hasRows && response.complaints.Any())
                            {
                                response.responseCode = "200";
                                response.responseMessage = "Complaints retrieved successfully.";
                            }
                            else if (reader.FieldCount > 0)
                            {
                                response.responseCode = "01";
                                response.responseMessage = "No complaints found.";
                            }
                            else
                            {
                                response.responseCode = "500";
                                response.responseMessage = "Unexpected error: no result returned.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }




        /// <summary>
        /// Another per-category list with the same reading and status logic, driven by the
        /// GetSpeekupComplaint key.
        /// </summary>
        public async Task<ComplaintResponse> GetSpeekupComplaintAsync(string userId)
        {
            ComplaintResponse response = new ComplaintResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetSpeekupComplaint"];
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@userID";
                        param.Value = userId;
                        command.Parameters.Add(param);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            bool hasRows = false;

                            while (await reader.ReadAsync())
                            {
                                hasRows = true;

                                if (reader["responseMessage"]?.ToString() == "User not found")
                                {
                                    response.responseCode = "404";
                                    response.responseMessage = "User not found in the system.";
                                    return response;
                                }

                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.complaints.Add(row);
                            }

                            if (hasRows && response.complaints.Any())
                            {
                                response.responseCode = "200";
                                response.responseMessage = "Complaints retrieved successfully.";
                            }
                            else if (reader.FieldCount > 0)
                            {
                                // An empty complaints list with "01" is a normal outcome here and
                                // is kept apart from the "500" case, where there was no result
                                // set.
                                response.responseCode = "01";
                                response.responseMessage = "No complaints found.";
                            }
                            else
                            {
                                response.responseCode = "500";
                                response.responseMessage = "Unexpected error: no result returned.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }





        /// <summary>
        /// Another per-category list with the same reading and status logic, driven by the
        /// GetSafetyHazardComplaint key.
        /// </summary>
        public async Task<ComplaintResponse> GetSafetyHazardComplaintAsync(string userId)
        {
            ComplaintResponse response = new ComplaintResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetSafetyHazardComplaint"];
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@userID";
                        param.Value = userId;
                        command.Parameters.Add(param);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            bool hasRows = false;

                            while (await reader.ReadAsync())
                            {
                                hasRows = true;

                                if (reader["responseMessage"]?.ToString() == "User not found")
                                {
                                    response.responseCode = "404";
                                    response.responseMessage = "User not found in the system.";
                                    return response;
                                }

                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.complaints.Add(row);
                            }

                            if (hasRows && response.complaints.Any())
                            {
                                response.responseCode = "200";
                                response.responseMessage = "Complaints retrieved successfully.";
                            }
                            else if (reader.FieldCount > 0)
                            {
                                response.responseCode = "01";
                                response.responseMessage = "No complaints found.";
                            }
                            else
                            {
                                response.responseCode = "500";
                                response.responseMessage = "Unexpected error: no result returned.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Whatever the exception type, including a missing configuration key or a
                // connection failure, the caller sees only "500" and the exception's message text.
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }



        // IBC APIs 
        public async Task<SimpleResponse> InsertComplaintRemarkAsync(InsertComplaintRemarkRequest request)
        {
            // Adds a remark to a complaint and passes back the procedure's own ResponseCode and
            // ResponseMessage from its first row, instead of deciding success in this method. No
            // defaults are set, because every path below assigns both fields.
            var response = new SimpleResponse();

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:InsertComplaintRemarks"];
                        command.CommandType = CommandType.StoredProcedure;

                        var userIdParam = command.CreateParameter();
                        userIdParam.ParameterName = "@userID";
                        // UserID and ComplaintID are sent as they are. ComplaintID is an int, so a
                        // request that never set it sends 0.
                        userIdParam.Value = request.UserID;
                        command.Parameters.Add(userIdParam);

                        var complaintIdParam = command.CreateParameter();
                        complaintIdParam.ParameterName = "@complaintID";
                        complaintIdParam.Value = request.ComplaintID;
                        command.Parameters.Add(complaintIdParam);

                        var ibcIdParam = command.CreateParameter();
                        ibcIdParam.ParameterName = "@ibcID";
                        // Optional values travel as DBNull when absent, so a null ibcID,
                        // StatusCode or Remarks reaches the procedure as a database NULL instead
                        // of being left out.
                        ibcIdParam.Value = request.ibcID.HasValue ? request.ibcID.Value : DBNull.Value;
                        command.Parameters.Add(ibcIdParam);

                        var statusParam = command.CreateParameter();
                        statusParam.ParameterName = "@statusCode";
                        // The cast to object gives both sides of ?? a common type; a string and
                        // DBNull share no other type.
                        statusParam.Value = request.StatusCode ?? (object)DBNull.Value;
                        command.Parameters.Add(statusParam);

                        var remarksParam = command.CreateParameter();
                        remarksParam.ParameterName = "@remarks";
                        remarksParam.Value = request.Remarks ?? (object)DBNull.Value;
                        command.Parameters.Add(remarksParam);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            // Only the first row is examined. Any further rows or result sets are
                            // ignored.
                            if (await reader.ReadAsync())
                            {
                                // The ?? fallbacks apply only to a C# null. A database NULL in
                                // these columns becomes an empty string, not "500" or "Unknown
                                // error". The columns must exist under these names, or the
                                // lookup's exception is caught as "500".
                                response.responseCode = reader["ResponseCode"]?.ToString() ?? "500";
                                response.responseMessage = reader["ResponseMessage"]?.ToString() ?? "Unknown error";
                            }
                            else
                            {
                                // A procedure that returns no row leaves the outcome unknown, so
                                // the call is reported as a failure.
                                response.responseCode = "500";
                                response.responseMessage = "No response returned from stored procedure.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "Exception: " + ex.Message;
            }

            return response;
        }




        /// <summary>
        /// Lists every row from the GetAllIBC procedure. Unlike the complaint lists, there is no
        /// "01" case: an empty result is still "200" with an empty data list.
        /// </summary>
        public async Task<IBCResponse> GetAllIBCsAsync()
        {
            IBCResponse response = new IBCResponse();

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetAllIBC"];
                        command.CommandType = CommandType.StoredProcedure;

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.data.Add(row);
                            }

                            // Set only after the whole result set has been read, so any exception
                            // thrown during reading skips this and goes to the catch block.
                            response.responseCode = "200";
                            response.responseMessage = "IBCs retrieved successfully.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "Error fetching IBCs: " + ex.Message;
                // Replaces data with a new empty list, so rows read before the failure are not
                // returned alongside the error.
                response.data = new List<Dictionary<string, object>>();
            }

            return response;
        }


        /// <summary>
        /// Has the same shape as GetAllIBCsAsync but uses the GetAllWorkCode procedure. It is
        /// asynchronous despite its name and must be awaited.
        /// </summary>
        public async Task<workCodeResponse> GetAllWorkCode()
        {
            workCodeResponse response = new workCodeResponse();

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetAllWorkCode"];
                        command.CommandType = CommandType.StoredProcedure;

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.data.Add(row);
                            }

                            // An empty work code result still reports "200", as in the IBC list.
                            response.responseCode = "200";
                            response.responseMessage = "WorkCode retrieved successfully.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "Error fetching WorkCode: " + ex.Message;
                // As in GetAllIBCsAsync, rows read before the failure are dropped.
                response.data = new List<Dictionary<string, object>>();
            }

            return response;
        }






        /// <summary>
        /// Returns the procedure's rows for a complaint id and a permission id. The rows go into
        /// the complaints list even though the messages call them users, and there is no not-found
        /// check, so every row is copied.
        /// </summary>
        public async Task<ComplaintResponse> GetUsersByPermissionExcludingComplaintUserAsync(int complaintId, string permissionId)
        {
            ComplaintResponse response = new ComplaintResponse
            {
                responseCode = "500",
                responseMessage = "Something went wrong"
            };

            try
            {
                DbConnection connection = _dbContext.Database.GetDbConnection();
                {
                    await _dbContext.Database.OpenConnectionAsync();

                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Configuration["StoredProcedures:GetUsersByPermissionExcludingComplaintUser"];
                        command.CommandType = CommandType.StoredProcedure;

                        var complaintIdParam = command.CreateParameter();
                        complaintIdParam.ParameterName = "@complaintID";
                        complaintIdParam.Value = complaintId;
                        command.Parameters.Add(complaintIdParam);

                        var permissionIdParam = command.CreateParameter();
                        permissionIdParam.ParameterName = "@permissionID";
                        permissionIdParam.Value = permissionId;
                        // permissionId is a string and is sent without any conversion, unlike the
                        // optional values in InsertComplaintRemarkAsync, which are mapped to
                        // DBNull.
                        command.Parameters.Add(permissionIdParam);

                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            bool hasRows = false;

                            while (await reader.ReadAsync())
                            {
                                hasRows = true;
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                response.complaints.Add(row);
                            }

                            // As with the complaint lists, a result with no rows is "01", no
                            // users, and no result at all is "500".
                            if (hasRows && response.complaints.Any())
                            {
                                response.responseCode = "200";
                                response.responseMessage = "Users retrieved successfully.";
                            }
                            else if (reader.FieldCount > 0)
                            {
                                response.responseCode = "01";
                                response.responseMessage = "No users found.";
                            }
                            else
                            {
                                response.responseCode = "500";
                                response.responseMessage = "Unexpected error: no result returned.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.responseCode = "500";
                response.responseMessage = "An error occurred: " + ex.Message;
            }

            return response;
        }




    }
    /// <summary>
    /// Input for InsertComplaintRemarkAsync. That method passes UserID, ComplaintID, StatusCode,
    /// Remarks and ibcID to the procedure.
    /// </summary>
    public class InsertComplaintRemarkRequest
    {
        public string UserID { get; set; }
        public string employeeID { get; set; }
        public int ComplaintID { get; set; }
        public string StatusCode { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Nullable so callers can omit it; a missing value is sent as a database NULL.
        /// </summary>
        public int? ibcID { get; set; }
        public int? workCodeStatus { get; set; }
    }


    /// <summary>
    /// Has no property initializers. GetComplaintDetailByIdAsync sets every collection itself, so
    /// any other code that creates one must do the same before adding to the lists.
    /// </summary>
    public class ComplaintDetailRawResponse
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        public Dictionary<string, object> complaint { get; set; }
        public List<Dictionary<string, object>> documents { get; set; }
        public List<Dictionary<string, object>> remarks { get; set; }
        public List<Dictionary<string, object>> feedback { get; set; }
    }

    /// <summary>
    /// Holds only a code and a message, both null until a method sets them.
    /// </summary>
    public class SimpleResponse
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
    }

    public class ComplaintStatusResponse
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        /// <summary>
        /// Initialized so the reading loop can call Add without a null check.
        /// </summary>
        public List<Dictionary<string, object>> statuses { get; set; } = new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// Shared by the per-category complaint lists and the user lookup. Because complaints starts as
    /// an empty list, callers get an empty collection rather than null when nothing is found.
    /// </summary>
    public class ComplaintResponse
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        public List<Dictionary<string, object>> complaints { get; set; } = new List<Dictionary<string, object>>();
    }

    public class IBCResponse
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        /// <summary>
        /// Initialized so the reading loop can call Add directly. The catch block in
        /// GetAllIBCsAsync replaces it with a fresh empty list.
        /// </summary>
        public List<Dictionary<string, object>> data { get; set; } = new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// Same shape as IBCResponse, filled by GetAllWorkCode.
    /// </summary>
    public class workCodeResponse
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        public List<Dictionary<string, object>> data { get; set; } = new List<Dictionary<string, object>>();
    }
}
