/*
 * Exchanges the current bearer token for a new one with a GET to the refresh endpoint. The outcome
 * is shaped like login: a non-blank body on a success status becomes the new token, and every
 * other outcome becomes Failure with a message. ClmsClient.RefreshToken checks that the token is
 * not blank before calling and replaces its Token only on Success.
 */
using Vallarix.LMS.WebService.Client.Helpers;
using Vallarix.LMS.WebService.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Vallarix.LMS.WebService.Client.Processes;

public static class RefreshTokenProcess
{
    /// <summary>
    /// Get a new token using the current token (so the active user must still exist).
    /// </summary>
    /// <param name="endpointUrl">The API endpoint URL associated with this process.</param>
    /// <param name="currentToken">The current token holding the credentials.</param>
    /// <returns></returns>
    public static async Task<LoginAndRefreshTokenResponse> RefreshToken(Uri endpointUrl, string currentToken)
    {
        using var httpClient = new HttpClient();
        // The header goes on this private client's defaults, so it applies only to the one request
        // made below. The value is "Bearer " followed by the token unchanged.
        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + currentToken);
        LoginAndRefreshTokenResponse clientResponse;
        try
        {
            // No body is sent, so the server can only tell the user from the token in the header.
            var response = await httpClient.GetAsync(endpointUrl);

            // If the request failed, record the HTTP error code.
            if (!response.IsSuccessStatusCode)
            {
                // For example, if the server rejects an expired token with 401, StatusCodeHelper
                // gives "The user is not authorized 401."
                clientResponse = new LoginAndRefreshTokenResponse
                {
                    ResponseType = EBasicResponseType.Failure,
                    ErrorMessage = StatusCodeHelper.HttpStatusCodeMessage(response.StatusCode)
                };
            }
            else
            {
                // The new token is the raw response text, not JSON.
                var token = await response.Content.ReadAsStringAsync();
                // A blank body is treated as failure, so the caller never stores an empty token.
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
            // Transport errors are mapped to text through HttpHelpers and are not rethrown.
            clientResponse = new LoginAndRefreshTokenResponse
            {
                ResponseType = EBasicResponseType.Failure,
                ErrorMessage = HttpHelpers.HttpRequestErrorToString(hre.HttpRequestError)
            };
        }
        catch (Exception ex)
        {
            // All remaining exceptions are also caught, so this method does not throw for request
            // failures.
            clientResponse = new LoginAndRefreshTokenResponse
            {
                ResponseType = EBasicResponseType.Failure,
                ErrorMessage = ex.Message
            };
        }

        // Exactly one response object reaches here from whichever branch ran.
        return clientResponse;
    }
}
