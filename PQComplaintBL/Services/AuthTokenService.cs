/*
 * Issues a signed JWT to callers who present an encrypted one-time code, and checks user
 * credentials against a stored procedure that returns permissions and profile data. GenerateToken
 * Base64-decodes and TripleDES-decrypts the code through DecryptText and DoDecrypt. It compares
 * the plain text with the configured oAuthToken and signs a 24-hour token on a match. ValidateUser
 * hashes the password with ComputeHash, keyed by the user id, then opens the shared context's
 * connection and reads two result sets into a UserValidationResponse. Both methods catch every
 * exception and report it as response code "01" instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using PQComplaintBL.DBModels;
using PQComplaintBL.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace PQComplaintBL.Services
{
    public class AuthTokenService : IAuthTokenService
    {
        /// <summary>
        /// Injected context; ValidateUser uses its underlying DbConnection directly rather than
        /// running LINQ queries.
        /// </summary>
        public readonly PQComplaintDbContext _dbContext;
               
        /// <summary>
        /// Supplies the oAuthToken reference value and the StoredProcedures:PermissionList
        /// procedure name.
        /// </summary>
        public IConfiguration Configuration { get; }

        public AuthTokenService(IConfiguration configuration, PQComplaintDbContext dbContext)
        {
            Configuration = configuration;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns null when the decrypted code does not match configuration, a "200" response with
        /// the serialized JWT on success, and a "01" response when decryption or signing throws,
        /// for example on input that is not valid Base64.
        /// </summary>
        public async Task<TokenResponse> GenerateToken(string tokenCode)
        {
            try
            {
                // Passing true selects the branch of DoDecrypt that MD5-hashes the key string to
                // 16 bytes before use.
                string oneTimeToken = DecryptText(tokenCode, true);
                string tokenRef = Configuration["oAuthToken"];
                // A missing oAuthToken setting makes tokenRef null, so Equals returns false and
                // the caller gets null, not an error response.
                if (!oneTimeToken.Equals(tokenRef))
                {
                    return null;
                }
                var tokenHandler = new JwtSecurityTokenHandler();
                // These ASCII bytes become the HMAC-SHA256 signing key, and whatever validates the
                // token must use the same bytes to accept it.
                var key = Encoding.ASCII.GetBytes("REPLACE_WITH_JWT_SIGNING_KEY_AT_LEAST_32_CHARACTERS_LONG");
                // The only claim is the decrypted code as NameIdentifier, and the expiry is fixed
                // at 24 hours after the current UTC time.
                var tokenDescriptor = new SecurityTokenDescriptor
                {
                    Subject = new ClaimsIdentity(
                    new[]
                    {
                        new Claim(ClaimTypes.NameIdentifier, oneTimeToken),
                    }
                    ),
                    Expires = DateTime.UtcNow.AddHours(24),
                    SigningCredentials = new SigningCredentials(
                       new SymmetricSecurityKey(key),
                       SecurityAlgorithms.HmacSha256Signature
                       )
                };
                var token = tokenHandler.CreateToken(tokenDescriptor);

                var response = new TokenResponse()
                {
                    responseCode = "200",
                    responseMessage = "Token generated successfully",
                    data = new TokenData()
                    {
                        token = tokenHandler.WriteToken(token)
                    }
                };
                return response;
            }
            catch (Exception ex)
            {
                // On failure the stack trace is carried in the token field, so callers must check
                // responseCode before treating data.token as a JWT.
                TokenResponse response = new TokenResponse()
                {
                    responseCode = "01",
                    responseMessage = "Token generated failed",
                    data = new TokenData()
                    {
                        token = ex.StackTrace
                    }
                };
                return response;

            }
        }

        /// <summary>
        /// A null request or blank password returns "Missing credentials" before any database work;
        /// a null Id throws inside the try and comes back as "Validate failed:" with the exception
        /// message.
        /// </summary>
        public async Task<UserValidationResponse> ValidateUser(APPUser request)
        {
            var response = new UserValidationResponse();
            response.Permissions = new Dictionary<string, List<string>>();

            try
            {
                // Basic null/empty check
                if (request == null || string.IsNullOrWhiteSpace(request.Password))
                {
                    return new UserValidationResponse
                    {
                        IsSuccessful = false,
                        responseCode = "01",
                        responseMessage = "Missing credentials"
                    };
                }

                // Compute password hash (business rule)
                string hashedPassword = ComputeHash(request.Id.ToString(), request.Password);

                // Open the context's connection; the context closes it when it is disposed
                var conn = _dbContext.Database.GetDbConnection();
                {
                    // Must happen before ExecuteReaderAsync, since the command is created on this
                    // connection and runs on it.
                    await _dbContext.Database.OpenConnectionAsync();

                    using (var command = conn.CreateCommand())
                    {
                        // The procedure is expected to return permission rows in its first result
                        // set and the user profile in its second.
                        command.CommandText = Configuration["StoredProcedures:PermissionList"];
                        command.CommandType = CommandType.StoredProcedure;

                        var userIdParam = command.CreateParameter();
                        userIdParam.ParameterName = "@UserId";
                        // ToString on the string Id returns the same text, which is also the key
                        // used for the password hash.
                        userIdParam.Value = request.Id.ToString();
                        command.Parameters.Add(userIdParam);

                        var passwordParam = command.CreateParameter();
                        passwordParam.ParameterName = "@Password";
                        // The procedure receives the uppercase HMAC hex string, not the plain
                        // password.
                        passwordParam.Value = hashedPassword;
                        command.Parameters.Add(passwordParam);

                        // Use async reader (DbCommand.ExecuteReaderAsync)
                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            // Check for invalid credentials result from SP
                            if (await reader.ReadAsync())
                            {
                                // The procedure signals bad credentials by returning the text
                                // "Invalid credentials" in the first column of the first row; any
                                // other value means this row is already a permission row.
                                var maybeInvalid = reader.GetValue(0)?.ToString();
                                if (maybeInvalid != null && maybeInvalid.Equals("Invalid credentials", StringComparison.OrdinalIgnoreCase))
                                {
                                    return new UserValidationResponse
                                    {
                                        IsSuccessful = false,
                                        responseCode = "01",
                                        responseMessage = "Invalid user credentials"
                                    };
                                }

                                // Read permissions, starting with the current row
                                do
                                {
                                    // Permissions are grouped under their parent id, e.g. rows
                                    // (A,1), (A,2), (B,3) give {A: [1, 2], B: [3]}.
                                    var parent = reader["PARENT_ID"]?.ToString();
                                    var perm = reader["PERMISSION_ID"]?.ToString();

                                    // Rows with a null or blank parent or permission are skipped
                                    // rather than stored under an empty key.
                                    if (!string.IsNullOrWhiteSpace(parent) && !string.IsNullOrWhiteSpace(perm))
                                    {
                                        if (!response.Permissions.ContainsKey(parent))
                                        {
                                            response.Permissions[parent] = new List<string>();
                                        }
                                        // Lists do not deduplicate, so a repeated row adds the
                                        // same permission twice.
                                        response.Permissions[parent].Add(perm);
                                    }
                                }
                                while (await reader.ReadAsync());
                            }

                            // Only the first row of the profile result set is read; if that set or
                            // its row is absent, the profile fields stay null.
                            if (await reader.NextResultAsync())
                            {
                                if (await reader.ReadAsync())
                                {
                                    // A column missing from the result set makes the indexer
                                    // throw, turning the whole call into a "Validate failed"
                                    // response.
                                    response.UserName = reader["UserName"]?.ToString();
                                    response.Email = reader["Email"]?.ToString();
                                    response.UserId = reader["userId"]?.ToString();
                                    response.RoleId = reader["roleID"]?.ToString();
                                    response.DomainGroup = reader["domainGroup"]?.ToString();
                                }
                            }
                        } 
                    } 
                }

                // Mark success and return
                response.IsSuccessful = true;
                // Success is reported even when the first result set was empty, leaving
                // Permissions empty and possibly the profile fields null.
                response.responseCode = "200";
                response.responseMessage = "User validated successfully";

                return response;
            }
            catch (Exception ex)
            {
                // Any database or hashing exception becomes a failure response carrying only its
                // message.
                return new UserValidationResponse
                {
                    IsSuccessful = false,
                    responseCode = "01",
                    responseMessage = "Validate failed: " + ex.Message
                };
            }
        }


        /// <summary>
        /// Supplies the fixed key string to DoDecrypt.
        /// </summary>
        private string DecryptText(string cipherText, bool useMd5Hash)
        {
            string key = "DECRYPTION_KEY_PLACEHOLDER";
            return DoDecrypt(key, cipherText, useMd5Hash);
        }
        /// <summary>
        /// Decrypts Base64 TripleDES ciphertext in ECB mode with PKCS7 padding and returns the
        /// result as UTF-8 text.
        /// </summary>
        private string DoDecrypt(string key, string cipherString, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            if (useHashing)
            {
                using (MD5CryptoServiceProvider hashMd5 = new MD5CryptoServiceProvider())
                {
                    // MD5 yields 16 bytes, a valid two-key TripleDES key length whatever the key
                    // string is.
                    keyArray = hashMd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                }
            }
            else
            {
                // Without hashing, the UTF-8 key must be exactly 16 or 24 bytes, or assigning
                // tdes.Key throws.
                keyArray = Encoding.UTF8.GetBytes(key);
            }
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            using (tdes)
            {
                ICryptoTransform cTransform = tdes.CreateDecryptor();
                // Padding is checked and removed here, so a wrong key or damaged ciphertext
                // usually throws a CryptographicException.
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                return Encoding.UTF8.GetString(resultArray);
            }
        }

        /// <summary>
        /// Returns the HMAC-SHA1 of the ASCII phrase, keyed by the ASCII key, as uppercase hex; the
        /// 20-byte digest becomes 40 characters.
        /// </summary>
        public static string ComputeHash(string key, string phrase)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {

                byte[] dataToHash = Encoding.ASCII.GetBytes(phrase);
                return ByteArrayToString(hmac.ComputeHash(dataToHash), true);
                
            }
        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits; the builder's capacity is only a starting
        /// size and grows as needed.
        /// </summary>
        static string ByteArrayToString(byte[] arrInput, bool fullLengthPassword = false)
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
                if (fullLengthPassword == true)
                {
                    for (i = 0; i < arrInput.Length; i++)
                    {
                        sOutput.Append(arrInput[i].ToString("X2"));
                    }
                }
                else
                {
                    // When fullLengthPassword is false the loop stops one byte short, so the last
                    // byte is left out, e.g. 20 bytes give 38 characters.
                    for (i = 0; i < arrInput.Length - 1; i++)
                    {
                        sOutput.Append(arrInput[i].ToString("X2"));
                    }
                }
            return sOutput.ToString();
        }

    }
    /// <summary>
    /// Payload of a TokenResponse; token holds the JWT on success and the stack trace on failure.
    /// </summary>
    public class TokenData
    {
        public string token { get; set; }
    }

    /// <summary>
    /// responseCode is the string "200" on success and "01" on failure.
    /// </summary>
    public class TokenResponse
    {
        public string responseCode { get; set; }
        public string responseMessage { get; set; }
        public TokenData data { get; set; }
    }
}
