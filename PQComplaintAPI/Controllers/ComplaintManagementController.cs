/*
 * Exposes versioned HTTP endpoints that look up, update and annotate complaints and return
 * reference lists. Each endpoint passes its inputs to IComplaintManagementService and returns the
 * service result as a 200 OK body. Every action follows the same sequence: start the shared timer
 * field, build a file logger and a Seq logger from configuration, record the inputs where there
 * are any, await one service method, stop the timer, and write one summary line to both loggers.
 * Any exception lands in the action's catch, which stops the same timer, logs the message with
 * code 500 to both loggers and returns HTTP 500 with responseCode "500". The remark endpoint adds
 * one step after a "200" result: it sends a push notification to the employee's devices through
 * IPushNotificationService.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using PQComplaintAPI.Common;
using PQComplaintBL.Interfaces;
using PQComplaintBL.Services;
using Serilog.Core;

namespace PQComplaintAPI.Controllers
{
    /// <summary>
    /// Combined with the route template, each action's path is api/v{version}/ComplaintManagement
    /// followed by its own segment, e.g. api/v1.0/ComplaintManagement/GetComplaintStatuses for
    /// version 1.0. ApiController makes model-binding failures, such as an unreadable [FromBody]
    /// payload, answer 400 before an action body runs. Those requests are therefore never timed or
    /// logged by the code below.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]")]
    public class ComplaintManagementController : ControllerBase
    {
        private readonly ILogger<ComplaintManagementController> _logger;
        /// <summary>
        /// Does all of the complaint reads and writes. Each action awaits exactly one of its
        /// methods. Most of its results expose responseCode and responseMessage, and the success
        /// logs read those two fields.
        /// </summary>
        private readonly IComplaintManagementService? _complaintManagementService;
        /// <summary>
        /// Used only by InsertComplaintRemark, to fetch device tokens and send the status-change
        /// notification.
        /// </summary>
        private readonly IPushNotificationService _pushNotificationService;
        /// <summary>
        /// Every action passes this to LoggerManager to build its file and Seq loggers. The
        /// controller reads no settings from it directly.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Carries elapsed-time state from StartTimer at the top of an action to StopTimer in
        /// either its success path or its catch path. Both calls must hit this same field within
        /// one action for the logged time to belong to that request.
        /// </summary>
        private TimerElapsed timerElapsed = new TimerElapsed();

        /// <summary>
        /// Stores the injected collaborators unchanged. If a service is not registered, controller
        /// activation fails before any action runs.
        /// </summary>
        public ComplaintManagementController(IComplaintManagementService complaintManagementService, ILogger<ComplaintManagementController> logger, IConfiguration configuration, IPushNotificationService pushNotificationService)
        {
            _complaintManagementService = complaintManagementService;
            _logger = logger;
            this._configuration = configuration;
            _pushNotificationService = pushNotificationService;
        }

        /// <summary>
        /// Returns one complaint's detail. A query without complaintId binds to 0 and is still
        /// forwarded to the service. Success always answers HTTP 200 whatever result.responseCode
        /// holds, so callers must read the body's responseCode. Only an exception produces HTTP
        /// 500, and that message includes ex.Message.
        /// </summary>
        [HttpGet]
        [Route("GetComplaintDetail")]
        [ServiceFilter(typeof(TokenAuthFilter))]
        public async Task<IActionResult> GetComplaintDetail(int complaintId)
        {
            // Captured before the try so that both the success line and the error line can report
            // the request path.
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            // Overwritten in both branches, so the initial 0 never reaches a log line.
            int statusCode = 0;

            // Started before the loggers are built, so the logged elapsed time covers logger setup
            // and serialization as well as the service call.
            timerElapsed.StartTimer();
            // Both loggers come from configuration on each request. Only the file logger receives
            // the Start and End marker lines; the Seq logger gets the summary and error lines
            // alone.
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetComplaintDetail **********");

            // Request Param
            string requestParamResult = "Request Param = " + JsonConvert.SerializeObject(new { complaintId });

            try
            {

                // An exception thrown here skips all of the success logging and jumps to the catch
                // below.
                var result = await _complaintManagementService.GetComplaintDetailByIdAsync(complaintId);

                executionTime = timerElapsed.StopTimer();
                // Read before Ok(result) executes, so this is the response's current status (200
                // unless something earlier changed it), not the service's responseCode.
                statusCode = HttpContext.Response.StatusCode;
                // Only the code and message are logged, so the complaint detail itself stays out
                // of both log sinks.
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                // Serilog fills the named holes by position: path, statusCode, executionTime,
                // request string, response string. A line might read HTTP GET
                // /api/v1.0/ComplaintManagement/GetComplaintDetail responded 200 in 35.2 ms,
                // followed by the request and response JSON.
                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                    path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetComplaintDetail **********");

                // The service result becomes the response body unchanged.
                return Ok(result);
            }
            catch (Exception ex)
            {
                // Stopped here as well, so the error line reports how long the request ran before
                // it failed.
                executionTime = timerElapsed.StopTimer();
                // Set by hand because the response has not been written yet. It matches the
                // StatusCode(500) returned below.
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                          path, statusCode, executionTime, requestParamResult, ex.Message);
                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                         path, statusCode, executionTime, requestParamResult, ex.Message);
                // ex.Message is sent back to the caller in responseMessage as well as logged. On
                // this path no End marker is written to the file log.
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving complaint detail: " + ex.Message });
            }
        }

        /// <summary>
        /// Lists the complaint statuses. The action takes no input, so the request part of both log
        /// lines is the fixed text No Params.
        /// </summary>
        [HttpGet]
        [ServiceFilter(typeof(TokenAuthFilter))]
        [Route("GetComplaintStatuses")]
        public async Task<IActionResult> GetComplaintStatuses()
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetComplaintStatuses **********");

            // Request Param
            string requestParam = "No Params";

            try
            {

                // As in the other actions, an exception skips straight to the catch. Otherwise the
                // result is returned as the 200 body.
                var result = await _complaintManagementService.GetComplaintStatusesAsync();

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParam, responseParams);
                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                   path, statusCode, executionTime, requestParam, responseParams);
                fileLogger.Information("********** End: GetComplaintStatuses **********");
                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParam, ex.Message);
                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParam, ex.Message);
                // Like GetComplaintDetail, this error body carries ex.Message. The per-category
                // lists further down return a fixed message instead.
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving statuses: " + ex.Message });
            }
        }

        /// <summary>
        /// Updates a complaint through POST, but all three arguments bind from the query string
        /// because none is marked FromBody. allocatedUserId may be omitted, in which case it
        /// reaches the service as null.
        /// </summary>
        [HttpPost]
        [ServiceFilter(typeof(TokenAuthFilter))]
        [Route("UpdateComplaint")]
        public async Task<IActionResult> UpdateComplaint(int complaintId, string userId, string? allocatedUserId = null)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: UpdateComplaint **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { complaintId, userId, allocatedUserId });

            try
            {
                // The service decides what the update changes. The controller forwards its
                // arguments without checking them.
                var result = await _complaintManagementService.UpdateComplaintAsync(complaintId, userId, allocatedUserId);
                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                // These lines say POST rather than GET so the verb in the log matches the HttpPost
                // attribute.
                fileLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                          path, statusCode, executionTime, requestParamResult, responseParams);


                seqLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                    path, statusCode, executionTime, requestParamResult, responseParams);

                fileLogger.Information("********** End: UpdateComplaint **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                           path, statusCode, executionTime, requestParamResult, ex.Message);
                seqLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                    path, statusCode, executionTime, requestParamResult, ex.Message);
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while updating complaint: " + ex.Message });
            }
        }

        /// <summary>
        /// First of six nearly identical per-category queries keyed by userId: electricity,
        /// billing, new connection, net metering, SpeekUp and safety hazard. They differ only in
        /// the service method and the marker text. Unlike the three actions above, their catch
        /// writes the End marker and returns a fixed message without ex.Message.
        /// </summary>
        [HttpGet]
        [Route("GetElectricityComplaint")]
        [ServiceFilter(typeof(TokenAuthFilter))]
        public async Task<IActionResult> GetElectricityComplaint(string userId)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetElectricityComplaint **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { userId });

            try
            {

                // The userId is passed through as given, and the service decides which complaints
                // belong to it.
                var result = await _complaintManagementService.GetElectricityComplaintAsync(userId);

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                 path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetElectricityComplaint **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParamResult, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParamResult, ex.Message);
                // The End marker is written on this failure path too, so both paths of this action
                // close their Start line in the file log.
                fileLogger.Information("********** End: GetElectricityComplaint **********");
                // ex.Message is left out of the body and appears only in the two error log lines.
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving complaints." });
            }
        }

        /// <summary>
        /// Same flow as GetElectricityComplaint, but it calls GetBillingComplaintAsync. A change to
        /// the logging pattern in one of the category actions needs the same change in the other
        /// five.
        /// </summary>
        [HttpGet]
        [ServiceFilter(typeof(TokenAuthFilter))]
        [Route("GetBillingComplaint")]
        public async Task<IActionResult> GetBillingComplaint(string userId)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetBillingComplaint **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { userId });

            try
            {

                var result = await _complaintManagementService.GetBillingComplaintAsync(userId);

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                 path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetBillingComplaint **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParamResult, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParamResult, ex.Message);
                // As in the electricity action, the failure path still closes the Start marker.
                fileLogger.Information("********** End: GetBillingComplaint **********");
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving complaints." });
            }
        }

        /// <summary>
        /// Same flow as the other category queries, forwarding userId to
        /// GetNewConnectionComplaintAsync and returning a fixed error message on failure.
        /// </summary>
        [HttpGet]
        [Route("GetNewConnectionComplaint")]
        [ServiceFilter(typeof(TokenAuthFilter))]
        public async Task<IActionResult> GetNewConnectionComplaint(string userId)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetNewConnectionComplaint **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { userId });

            try
            {

                var result = await _complaintManagementService.GetNewConnectionComplaintAsync(userId);

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                 path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetNewConnectionComplaint **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParamResult, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParamResult, ex.Message);
                fileLogger.Information("********** End: GetNewConnectionComplaint **********");
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving complaints." });
            }
        }

        /// <summary>
        /// Same flow as the other category queries, forwarding userId to
        /// GetNetMeteringComplaintAsync.
        /// </summary>
        [HttpGet]
        [Route("GetNetMeteringComplaint")]
        [ServiceFilter(typeof(TokenAuthFilter))]
        public async Task<IActionResult> GetNetMeteringComplaint(string userId)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetNetMeteringComplaint **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { userId });

            try
            {

                var result = await _complaintManagementService.GetNetMeteringComplaintAsync(userId);

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                 path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetNetMeteringComplaint **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParamResult, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParamResult, ex.Message);
                fileLogger.Information("********** End: GetNetMeteringComplaint **********");
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving complaints." });
            }
        }

        /// <summary>
        /// The route and action are spelled SpeekUp, while the service method is
        /// GetSpeekupComplaintAsync. Clients call the route string, so renaming it changes the
        /// public URL.
        /// </summary>
        [HttpGet]
        [Route("GetSpeekUpComplaint")]
        [ServiceFilter(typeof(TokenAuthFilter))]

        public async Task<IActionResult> GetSpeekUpComplaint(string userId)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetSpeekUpComplaint **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { userId });

            try
            {

                var result = await _complaintManagementService.GetSpeekupComplaintAsync(userId);

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                 path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetSpeekUpComplaint **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParamResult, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParamResult, ex.Message);
                fileLogger.Information("********** End: GetSpeekUpComplaint **********");

                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving complaints." });
            }
        }

        /// <summary>
        /// Same flow as the other category queries, forwarding userId to
        /// GetSafetyHazardComplaintAsync.
        /// </summary>
        [HttpGet]
        [Route("GetSafetyHazardComplaint")]
        [ServiceFilter(typeof(TokenAuthFilter))]

        public async Task<IActionResult> GetSafetyHazardComplaint(string userId)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetSafetyHazardComplaint **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { userId });

            try
            {

                var result = await _complaintManagementService.GetSafetyHazardComplaintAsync(userId);

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                 path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetSafetyHazardComplaint **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParamResult, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParamResult, ex.Message);
                fileLogger.Information("********** End: GetSafetyHazardComplaint **********");

                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving complaints." });
            }
        }

        /// <summary>
        /// The route comes from the HttpPost template, giving
        /// .../ComplaintManagement/insert-remark. The JSON body binds to
        /// InsertComplaintRemarkRequest.
        /// </summary>
        [HttpPost("insert-remark")]
        [ServiceFilter(typeof(TokenAuthFilter))]

        public async Task<IActionResult> InsertComplaintRemark([FromBody] InsertComplaintRemarkRequest request)
        {

            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: InsertComplaintRemark **********");

            // The whole request body is serialized into both log lines, so every field of the
            // remark request reaches the file and Seq sinks.
            string requestLog = "Request Body = " + JsonConvert.SerializeObject(request);

            try
            {
                // The insert runs first. The notification step below depends on its result and
                // never runs if this call throws.
                var result = await _complaintManagementService.InsertComplaintRemarkAsync(request);


                // Only the exact string "200" triggers a notification. Any other responseCode
                // skips straight to logging and still returns HTTP 200 with that result.
                if (result.responseCode == "200")
                {
                    fileLogger.Information(" InsertComplaintRemark Fetching Device Token...");
                    // Tokens are looked up for request.employeeID, so the notification goes to
                    // that employee's devices rather than to the caller.
                    string[] deviceTokens = await _pushNotificationService.GetDeviceToken(request.employeeID);
                    // A null or empty token array skips both Firebase setup and sending, and the
                    // remark result is returned as usual.
                    if (deviceTokens != null && deviceTokens.Length > 0)
                    {

                        // Called on every request that notifies, right before the send that
                        // depends on it.
                        _pushNotificationService.InitializeFirebase();

                        // Carries a single screen entry alongside the visible title and body of
                        // the notification.
                        var dataPayload = new Dictionary<string, string>
                        {
                            { "screen", "/pq-complaint" }
                        };

                        fileLogger.Information(" InsertComplaintRemark Sending Complaint Notification to ..." + request.employeeID);

                        // The title is built from the complaint id, e.g. ComplaintID: 1234, and
                        // the body text is fixed. Because this is awaited inside the try, an
                        // exception from the token lookup or the send lands in the catch and
                        // returns 500, even though the remark insert has already finished.
                        await _pushNotificationService.SendNotificationAsync(deviceTokens, "ComplaintID: " + request.ComplaintID.ToString(), "Complaint Status has been changed.", dataPayload);
                    }

                }


                // Stopped after the notification step, so the logged time includes the token
                // lookup and the send when they happen.
                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestLog, responseParams);

                seqLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                 path, statusCode, executionTime, requestLog, responseParams);

                fileLogger.Information("********** End: InsertComplaintRemark **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestLog, ex.Message);
                seqLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestLog, ex.Message);

                fileLogger.Information("********** End: InsertComplaintRemark **********");
                // The body carries ex.Message, which here may come from the insert, the token
                // lookup or the send.
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while inserting remark: " + ex.Message });
            }
        }

        /// <summary>
        /// Returns the IBC list and takes no input, so neither log line has a request part.
        /// </summary>
        [HttpGet]
        [ServiceFilter(typeof(TokenAuthFilter))]
        [Route("GetAllIBCs")]
        public async Task<IActionResult> GetAllIBCs()
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetAllIBCs **********");

            try
            {
                var result = await _complaintManagementService.GetAllIBCsAsync();

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                // Unlike most actions, which log only responseCode and responseMessage, this
                // serializes the entire result. Every IBC entry goes into both log sinks, and the
                // log line grows with the list.
                string responseParams = JsonConvert.SerializeObject(result);

                // With no request string, the template has four holes, filled in order: path,
                // code, elapsed time, response.
                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Response: {Response}",
             path, statusCode, executionTime, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Response: {Response}",
                   path, statusCode, executionTime, responseParams);

                fileLogger.Information("********** End: GetAllIBCs **********");
                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Error: {Error}",
                      path, statusCode, executionTime, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Error: {Error}",
                     path, statusCode, executionTime, ex.Message);
                fileLogger.Information("********** End: GetAllIBCs **********");
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving IBC list." });
            }
        }

        /// <summary>
        /// The route text GetUsersLis-LockedComplaint differs from the action name. Clients call
        /// the route; the action name appears only in the marker lines. Both complaintId and
        /// permissionId go to the service, which chooses which users to return.
        /// </summary>
        [HttpGet]
        [Route("GetUsersLis-LockedComplaint")]
        [ServiceFilter(typeof(TokenAuthFilter))]
        public async Task<IActionResult> GetUsersByPermissionExcludingComplaintUser(int complaintId, string permissionId)
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetUsersByPermissionExcludingComplaintUser **********");

            // Request Param
            string requestParamResult = "Request Param=" + JsonConvert.SerializeObject(new { complaintId, permissionId });

            try
            {

                var result = await _complaintManagementService.GetUsersByPermissionExcludingComplaintUserAsync(complaintId, permissionId);

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string responseParams = JsonConvert.SerializeObject(new { responseCode = result.responseCode, responseMessage = result.responseMessage });

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
             path, statusCode, executionTime, requestParamResult, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                  path, statusCode, executionTime, requestParamResult, responseParams);
                fileLogger.Information("********** End: GetUsersByPermissionExcludingComplaintUser **********");

                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                      path, statusCode, executionTime, requestParamResult, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Request: {Request}, Error: {Error}",
                     path, statusCode, executionTime, requestParamResult, ex.Message);
                fileLogger.Information("********** End: GetUsersByPermissionExcludingComplaintUser **********");

                // Like the category queries, the body has a fixed message, and ex.Message goes
                // only to the logs.
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving users." });
            }
        }

        /// <summary>
        /// Same flow as GetAllIBCs: no input, the whole result serialized into the success logs,
        /// and a fixed error message.
        /// </summary>
        [HttpGet]
        [ServiceFilter(typeof(TokenAuthFilter))]
        [Route("GetAllWorkCode")]
        public async Task<IActionResult> GetAllWorkCode()
        {
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;

            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);
            fileLogger.Information("********** Start: GetAllWorkCode **********");

            try
            {
                // This service method has no Async suffix, but it is awaited like the others, so
                // its exceptions still reach the catch below.
                var result = await _complaintManagementService.GetAllWorkCode();

                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                // The whole work-code result is logged, as in GetAllIBCs, so large lists produce
                // long log lines in both sinks.
                string responseParams = JsonConvert.SerializeObject(result);

                fileLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Response: {Response}",
             path, statusCode, executionTime, responseParams);

                seqLogger.Information("HTTP GET {path} responded {code} in {Elapsed} ms - Response: {Response}",
                   path, statusCode, executionTime, responseParams);

                fileLogger.Information("********** End: GetAllWorkCode **********");
                return Ok(result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = 500;
                fileLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Error: {Error}",
                      path, statusCode, executionTime, ex.Message);

                seqLogger.Error("HTTP GET {path} responded {code} in {Elapsed} ms - Error: {Error}",
                     path, statusCode, executionTime, ex.Message);
                fileLogger.Information("********** End: GetAllWorkCode **********");
                return StatusCode(500, new { responseCode = "500", responseMessage = "An error occurred while retrieving IBC list." });
            }
        }

    }
}
