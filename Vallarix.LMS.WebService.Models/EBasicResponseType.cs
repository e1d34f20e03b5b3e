namespace Vallarix.LMS.WebService.Models;

/// <summary>
/// Outcome of a login, token refresh or computer registration.
/// </summary>
public enum EBasicResponseType
{
    Success,
    Failure,
    UnknownError,
}
