namespace Vallarix.LMS.WebService.Models.CheckLicenses;

/// <summary>
/// One requested feature, with the signature id of the licence held for it, if any.
/// </summary>
public class FeatureCheckRequest
{
    public string FeatureId { get; set; }

    public string LicenseSignatureId { get; set; }
}
