using System.Net;

namespace Vallarix.LMS.WebService.Client.Helpers;

/// <summary>
/// Semantically equivalent status codes as a common subset for different versions of .NET,
/// since .NET versions may have different/missing/new values..
/// </summary>
internal enum EHttpCommonStatusCode
{
    Ok200,
    BadRequest400,
    Unauthorized401,
    Forbidden403,
    NotFound404,
    InternalServerError500,
    ServiceUnavailable503,
}

/// <summary>
/// Turns HTTP status codes into readable error text. It is used only for non-success responses.
/// </summary>
internal static class StatusCodeHelper
{
    /// <summary>
    /// Gets an equivalent status code as defined by the enum EHttpCommonStatusCode (i.e., status codes that are common to
    /// all tested versions of .NET).
    /// </summary>
    /// <param name="statusCode">HTTP status code.</param>
    /// <returns></returns>
    public static EHttpCommonStatusCode? EquivalentCode(HttpStatusCode statusCode)
        =>
            statusCode switch
            {
                HttpStatusCode.OK => EHttpCommonStatusCode.Ok200,
                HttpStatusCode.BadRequest => EHttpCommonStatusCode.BadRequest400,
                HttpStatusCode.Unauthorized => EHttpCommonStatusCode.Unauthorized401,
                HttpStatusCode.Forbidden => EHttpCommonStatusCode.Forbidden403,
                HttpStatusCode.NotFound => EHttpCommonStatusCode.NotFound404,
                HttpStatusCode.InternalServerError => EHttpCommonStatusCode.InternalServerError500,
                HttpStatusCode.ServiceUnavailable => EHttpCommonStatusCode.ServiceUnavailable503,
                _ => null
            };

    /// <summary>
    /// Gets a human-readable message for HTTP status code.
    /// </summary>
    /// <param name="code">The status code.</param>
    /// <returns></returns>
    public static string HttpStatusCodeMessage(HttpStatusCode code)
    {
        var equivalentCode = EquivalentCode(code);
        if (equivalentCode.HasValue)
        {
            // Ok200 maps to the generic text because a 200 never reaches this path. Only
            // non-success statuses are passed in.
            return equivalentCode.Value switch
            {
                EHttpCommonStatusCode.BadRequest400 => "Bad Request code 400.",
                EHttpCommonStatusCode.Unauthorized401 => "The user is not authorized 401.",
                EHttpCommonStatusCode.Forbidden403 => "The request resource is forbidden 403.",
                EHttpCommonStatusCode.NotFound404 => "The resource is not found 404.",
                EHttpCommonStatusCode.InternalServerError500 => "The server has an internal error 500.",
                EHttpCommonStatusCode.ServiceUnavailable503 => "The server is unavailable 503.",
                _ => "The request returned a failed status code"
            };
        }

        // Unmapped codes are formatted through the enum's ToString. For example 409 gives
        // "...status code Conflict." and a code with no named value gives its number.
        return $"The request returned a failed status code {code}.";
    }
}
