/*
 * Posts login credentials as JSON to the login endpoint and turns every outcome into a
 * LoginAndRefreshTokenResponse instead of throwing. On a success status the whole response body is
 * taken as the token. A blank body, a failed status, a transport error or any other exception each
 * yields Failure with a message. ClmsClient.Login keeps the token only when ResponseType is
 * Success.
 */
using Vallarix.LMS.WebService.Client.Helpers;
using Vallarix.LMS.WebService.Models;
using Vallarix.LMS.WebService.Models.Login;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Vallarix.LMS.WebService.Client.Processes;

public static class LoginProcess
{
    /// <summary>
    /// Login to the licenses management system using a login name and password.
    /// </summary>
    /// <param name="endpointUrl">The API endpoint URL associated with this process.</param>
    /// <param name="request">The login request object holding the needed credentials.</param>
    /// <returns></returns>
    public static async Task<LoginAndRefreshTokenResponse> Login(Uri endpointUrl, LoginRequest request)
    {
        // A fresh client is made per call and disposed on return. No Authorization header is added
        // here, because this call is what obtains the token.
        using var httpClient = new HttpClient();
        // Each branch and each catch assigns this, so the single return at the end always has a
        // value.
        LoginAndRefreshTokenResponse clientResponse;
        try
        {
            // A status such as 401 does not throw; it comes back as the response and is handled
            // just below.
            var response = await httpClient.PostAsJsonAsync(endpointUrl, request);

            // If the request failed, record the HTTP error code.
            if (!response.IsSuccessStatusCode)
            {
                clientResponse = new LoginAndRefreshTokenResponse
                {
                    ResponseType = EBasicResponseType.Failure,
                    ErrorMessage = StatusCodeHelper.HttpStatusCodeMessage(response.StatusCode)
                };
            }
            else
            {
                // The body is read as plain text, not parsed as JSON, so the returned string
                // becomes the token exactly as received.
                var token = await response.Content.ReadAsStringAsync();
                // An empty or whitespace-only body counts as failure. This keeps a blank token out
                // of ClmsClient, whose other calls reject a blank Token.
                clientResponse = !string.IsNullOrWhiteSpace(token) ?
                    new LoginAndRefreshTokenResponse
                    {
                        ResponseType = EBasicResponseType.Success,
                        Token = token
                    }
                    :
                    new LoginAndRefreshTokenResponse
                    {
                        ResponseType = EBasicResponseType.Failure,
                        ErrorMessage = "Authentication token not provided."
                    };
            }
        }
        catch (HttpRequestException hre)
        {
            // Network-level failures such as DNS, connection or TLS errors land here and are
            // reported through their HttpRequestError code.
            clientResponse = new LoginAndRefreshTokenResponse
            {
                ResponseType = EBasicResponseType.Failure,
                ErrorMessage = HttpHelpers.HttpRequestErrorToString(hre.HttpRequestError)
            };
        }
        catch (Exception ex)
        {
            // Any other exception, such as the TaskCanceledException that an HttpClient timeout
            // raises, is reported by its Message.
            clientResponse = new LoginAndRefreshTokenResponse
            {
                ResponseType = EBasicResponseType.Failure,
                ErrorMessage = ex.Message
            };
        }

        return clientResponse;
    }
}
