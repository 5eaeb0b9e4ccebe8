/*
 * Exposes two POST actions that pass a token code or app-user credentials to IAuthTokenService and
 * return its result, wrapped in timing and logging. Each action starts the TimerElapsed field,
 * builds a file logger and a Seq logger from configuration, writes the request with secrets
 * masked, awaits the service, stops the timer, and logs one line with path, status, elapsed
 * milliseconds and a reduced response. An exception from the service is logged as an error to both
 * sinks and answered with status 500 and responseCode "01". LoginAppUser also runs behind
 * TokenAuthFilter and turns away short passwords before any of this.
 */
using PQComplaintBL.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PQComplaintBL.Services;
using Serilog.Core;
using PQComplaintAPI.Common;
using Microsoft.Extensions.Configuration;
using PQComplaintBL.DBModels;

namespace PQComplaintAPI.Controllers
{
    /// <summary>
    /// GenerateToken has no route template of its own, so it answers POST on this controller route
    /// itself, for example api/v1/AuthToken; LoginAppUser adds its own segment.
    /// </summary>
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiController]
    public class AuthTokenController : ControllerBase
    {
        #region Properties
        private readonly ILogger<AuthTokenController> _logger;
        private readonly IAuthTokenService _tokenService;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Each action starts this timer before building its loggers and stops it in both the
        /// success and catch branches, so the logged elapsed time covers logger setup plus the
        /// service call.
        /// </summary>
        private TimerElapsed timerElapsed = new TimerElapsed();
        #endregion
        #region Constructor
        public AuthTokenController(IAuthTokenService tokenService, ILogger<AuthTokenController> logger, IConfiguration configuration)
        {
            _tokenService = tokenService;
            _logger = logger;
            _configuration = configuration;
        }
        #endregion

        #region GenerateToken
        /// <summary>
        /// Generate Token (http//:localhost/api/v-/AuthToken/GenerateToken)
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Token generated success</response>
        /// <response code="400">Token generated failed</response>
        [HttpPost]

        public async Task<IActionResult> GenerateToken(string tokenCode)
        {

            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;
            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);

            fileLogger.Information("********** Start: GenerateToken **********");
            // The code is a credential, so like the login password it is logged as a fixed mask.
            string Request = "TokenCode=********";

            try
            {
                TokenResponse response = await _tokenService.GenerateToken(tokenCode);
                executionTime = timerElapsed.StopTimer();
                // Read before Ok is returned, so this is the status the response holds at that
                // point, the default 200 unless earlier code changed it, not the code of the
                // result being built.
                statusCode = HttpContext.Response.StatusCode;

                // Only responseCode and responseMessage reach the log; any other member of the
                // service result is returned to the caller but never written to either sink.
                string Response = JsonConvert.SerializeObject(new
                {
                    responseCode = response.responseCode,
                    responseMessage = response.responseMessage
                });

                fileLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                        path, statusCode, executionTime, Request, Response);

                if (Response == null)
                {
                    fileLogger.Information("GenerateToken", Request, Response, "POST", path, (int)HttpStatusCode.BadRequest);
                    return Ok(new { responseCode = "01", responseMessage = "Please Provide Correct Code for token" });
                }

                // The Seq entry is written only here, after the file entry, so a request whose
                // service call throws reaches Seq solely through the catch branch.
                seqLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                    path, statusCode, executionTime, Request, Response);

                fileLogger.Information("********** End: GenerateToken **********");
                // Returns 200 with the full service result whatever its responseCode, so callers
                // must read responseCode to tell success from failure.
                return Ok(response);
            }
            catch (Exception ex)
            {

                executionTime = timerElapsed.StopTimer();
                // The 500 is set only by the return below, so the status logged here is the one
                // the response held before it, such as the default 200.
                statusCode = HttpContext.Response.StatusCode;
                string Response = $"responseCode={statusCode}, responseMessage=Token generated successfully, token={JsonConvert.SerializeObject(ex.StackTrace)}";

                fileLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                        path, statusCode, executionTime, Request, Response);

                seqLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                        path, statusCode, executionTime, Request, Response);

                // The caller sees only this fixed message; exception details go to the logs alone.
                return StatusCode(500, new { responseCode = "01", responseMessage = "Token generated failed" });

            }
        }

        #endregion

        #region LoginAppUser
        /// <summary>
        /// Validate App User (http//:localhost/api/v-/AuthToken/LoginAppUser)
        /// </summary>
        /// <param name="model">App user credentials</param>
        /// <returns></returns>
        /// <response code="200">User login success</response>
        /// <response code="400">User login failed</response>

        [HttpPost]
        [ServiceFilter(typeof(PQComplaintAPI.Common.TokenAuthFilter))]
        [Route("LoginAppUser")]
        public async Task<ActionResult> LoginAppUser([FromBody]APPUser model)
        {
            // TokenAuthFilter has already run by this point. A password of fewer than five
            // characters, such as "abcd", gets status 500 at once, before the timer starts or any
            // logger is built, so such attempts leave no log entry.
            if (model.Password.Length < 5) 
            {
                return StatusCode(500, new { responseCode = "01", responseMessage = "User Validate Failed", error = new List<Permission>() });
            }
            var path = HttpContext.Request.Path;
            double executionTime = 0;
            int statusCode = 0;
            timerElapsed.StartTimer();
            Logger fileLogger = LoggerManager.GetFileLogger(_configuration);
            Logger seqLogger = LoggerManager.GetSeqLogger(_configuration);

            fileLogger.Information("********** Start: LoginAppUser **********");
            string maskedPassword = "********";
            // The logged request shows model.Id as UserName and a fixed mask in place of the
            // password, so the real password never reaches either log.
            string Request = "Request Model=" + JsonConvert.SerializeObject(new { UserName = model.Id, Password = maskedPassword });

            try
            {
                var Result = await _tokenService.ValidateUser(model);
                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;

                string Response = JsonConvert.SerializeObject(new { IsSuccessful =Result.IsSuccessful , responseCode = Result .responseCode, responseMessage = Result.responseMessage, });

                fileLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                        path, statusCode, executionTime, Request, Response);

                seqLogger.Information("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                    path, statusCode, executionTime, Request, Response);

                fileLogger.Information("********** End: LoginAppUser **********");

                // As with GenerateToken, a failed validation still returns 200; IsSuccessful and
                // responseCode carry the outcome.
                return Ok(Result);
            }
            catch (Exception ex)
            {
                executionTime = timerElapsed.StopTimer();
                statusCode = HttpContext.Response.StatusCode;
                string Response = $"responseCode={statusCode}, responseMessage=Token generated successfully, token={JsonConvert.SerializeObject(ex.StackTrace)}";

                fileLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                        path, statusCode, executionTime, Request, Response);

                seqLogger.Error("HTTP POST {path} responded {code} in {Elapsed} ms - Request: {Request}, Response: {Response}",
                        path, statusCode, executionTime, Request, Response);

                // Unlike the short-password reply above, this body carries no error list.
                return StatusCode(500, new { responseCode = "01", responseMessage = "User Validate Failed" });
            }
        }
        #endregion
    }
}
