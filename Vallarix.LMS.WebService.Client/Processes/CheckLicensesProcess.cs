using Vallarix.LMS.WebService.Client.Helpers;
using Vallarix.LMS.WebService.Models.CheckLicenses;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Vallarix.LMS.WebService.Client.Processes;

/// <summary>
/// Failures are turned into ServerError responses with a readable message, so callers test
/// ResponseType rather than catching exceptions.
/// </summary>
public static class CheckLicensesProcess
{
    /// <summary>
    /// Requests a list of licenses available to the client.
    /// </summary>
    /// <param name="endpointUrl">The API endpoint URL associated with this process.</param>
    /// <param name="token">The authorization token.</param>
    /// <param name="request">The request object containing information about the requested licenses.</param>
    /// <returns></returns>
    public static async Task<CheckLicensesResponse> CheckLicenses(Uri endpointUrl, string token, CheckLicensesRequest request)
    {
        using var httpClient = new HttpClient();
        // Each call creates its own client, so the bearer header goes only on this request.
        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

        try
        {
            var response = await httpClient.PostAsJsonAsync(endpointUrl, request);

            // If the request failed, record the HTTP error code.
            if (!response.IsSuccessStatusCode)
            {
                return new CheckLicensesResponse
                {
                    ResponseType = ECheckLicensesResponseType.ServerError,
                    ErrorMessage = StatusCodeHelper.HttpStatusCodeMessage(response.StatusCode)
                };
            }

            var checkLicensesResponse = await response.Content.ReadFromJsonAsync<CheckLicensesResponse>();
            // A JSON body of literal null deserializes to null, and that case is reported as a
            // format error.
            return checkLicensesResponse ?? new CheckLicensesResponse
            {
                ResponseType = ECheckLicensesResponseType.ServerError,
                ErrorMessage = "Invalid HTTP response format."
            };

        }
        catch (HttpRequestException hre)
        {
            return new CheckLicensesResponse
            {
                ResponseType = ECheckLicensesResponseType.ServerError,
                ErrorMessage = HttpHelpers.HttpRequestErrorToString(hre.HttpRequestError)
            };
        }
        catch (Exception ex)
        {
            return new CheckLicensesResponse
            {
                ResponseType = ECheckLicensesResponseType.ServerError,
                ErrorMessage = ex.Message
            };
        }
    }
}
