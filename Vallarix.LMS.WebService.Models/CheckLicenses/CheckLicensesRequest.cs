using System.Collections.Generic;

namespace Vallarix.LMS.WebService.Models.CheckLicenses;

/// <summary>
/// Asks for the status of an application's features on one computer.
/// </summary>
public class CheckLicensesRequest
{
    public string VendorName { get; set; }

    public string AppId { get; set; }

    public List<FeatureCheckRequest> RequestedFeatures { get; set; }

    /// <summary>
    /// The node id as Base64 text.
    /// </summary>
    public string NodeId { get; set; }
}
