using Vallarix.LMS.WebService.Client.Helpers;
using Vallarix.LMS.WebService.Models;
using Vallarix.LMS.WebService.Models.Computers;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Vallarix.LMS.WebService.Client.Processes;

/// <summary>
/// Posts the computer details with the bearer token and reads a JSON RegisterComputerResponse from
/// the reply.
/// </summary>
public static class RegisterComputerProcess
{
    /// <summary>
    /// Register the computer in the licences management system database.
    /// </summary>
    /// <param name="endpointUrl">The API endpoint URL associated with this process.</param>
    /// <param name="token">The authorization token.</param>
    /// <param name="request">The request object containing the computer's required information.</param>
    /// <returns></returns>
    public static async Task<RegisterComputerResponse> RegisterComputer(Uri endpointUrl, string token, RegisterComputerRequest request)
    {
        using var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

        try
        {
            var response = await httpClient.PostAsJsonAsync(endpointUrl, request);

            // If the request failed, record the HTTP error code.
            if (!response.IsSuccessStatusCode)
            {
                return new RegisterComputerResponse
                {
                    ResponseType = EBasicResponseType.Failure,
                    ErrorMessage = StatusCodeHelper.HttpStatusCodeMessage(response.StatusCode)
                };
            }

            // The server's own ResponseType and ErrorMessage are passed through unchanged when the
            // body parses.
            var registerResponse = await response.Content.ReadFromJsonAsync<RegisterComputerResponse>();
            // A body of literal null gives a null result, which is returned as a generic Failure.
            return registerResponse ?? new RegisterComputerResponse
            {
                ResponseType = EBasicResponseType.Failure,
                ErrorMessage = "Error reading the response from the server"
            };
        }
        catch (HttpRequestException hre)
        {
            return new RegisterComputerResponse
            {
                ResponseType = EBasicResponseType.Failure,
                ErrorMessage = HttpHelpers.HttpRequestErrorToString(hre.HttpRequestError)
            };
        }
        catch (Exception ex)
        {
            return new RegisterComputerResponse
            {
                ResponseType = EBasicResponseType.Failure,
                ErrorMessage = ex.Message
            };
        }
    }
}
