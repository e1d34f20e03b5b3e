using System.Collections.Generic;

namespace Vallarix.LMS.WebService.Models.CheckLicenses;

/// <summary>
/// Result of a licence check: the status of each requested feature when accepted.
/// </summary>
public class CheckLicensesResponse
{
    public ECheckLicensesResponseType ResponseType { get; set; }

    public string ErrorMessage { get; set; }

    public List<FeatureStatusResponse> FeaturesStatus { get; set; }
}
