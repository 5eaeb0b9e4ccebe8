using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Text;

namespace PQComplaintAPI.Common
{
    /// <summary>
    /// Lets a request through only with "Authorization: Bearer &lt;token&gt;" carrying an unexpired
    /// token that AuthTokenService.GenerateToken signed with the key in Jwt:Key. Those tokens carry
    /// no issuer or audience, so neither is checked.
    /// </summary>
    public class TokenAuthFilter : IAuthorizationFilter
    {
        private readonly IConfiguration _configuration;

        public TokenAuthFilter(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            string header = context.HttpContext.Request.Headers.Authorization.ToString();
            string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring("Bearer ".Length).Trim() : null;

            try
            {
                new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_configuration["Jwt:Key"]))
                }, out _);
            }
            catch (Exception)
            {
                context.Result = new UnauthorizedObjectResult(new { responseCode = "401", responseMessage = "Unauthorized: a valid token is required." });
            }
        }
    }
}
