namespace Vallarix.LMS.WebService.Models.CheckLicenses;

/// <summary>
/// Whether a feature is licensed on the computer.
/// </summary>
public enum EFeatureCheckStatus
{
    Activated,
    NotActivated,
}
