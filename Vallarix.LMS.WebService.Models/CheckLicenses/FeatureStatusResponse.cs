namespace Vallarix.LMS.WebService.Models.CheckLicenses;

/// <summary>
/// The status of one feature, with the signed licence text when it is activated.
/// </summary>
public class FeatureStatusResponse
{
    public string FeatureId { get; set; }

    public EFeatureCheckStatus Status { get; set; }

    public string LicenseText { get; set; }
}
