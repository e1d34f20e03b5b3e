namespace Vallarix.LMS.WebService.Models.CheckLicenses;

/// <summary>
/// Outcome of a licence check.
/// </summary>
public enum ECheckLicensesResponseType
{
    Accepted,
    NodeUnknown,
    ServerError,
    UnknownError,
}
