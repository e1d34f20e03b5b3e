using System;

namespace Vallarix.LMS.LicenseVerification;

/// <summary>
/// A verified feature licence.
/// </summary>
public class FeatureLicense
{
    /// <summary>
    /// Gets the unique identifier of the licence
    /// </summary>
    public string LicenseId { get; }

    /// <summary>
    /// Gets the identifier of the licensed feature
    /// </summary>
    public string FeatureId { get; }

    /// <summary>
    /// Gets the date at which the licence expires
    /// </summary>
    public DateTime LockEnd { get; }

    /// <summary>
    /// Gets a short stable identifier of the licence's signature
    /// </summary>
    public string SignatureId { get; }

    internal FeatureLicense(string licenseId, string featureId, DateTime lockEnd, string signatureId)
    {
        LicenseId = licenseId;
        FeatureId = featureId;
        LockEnd = lockEnd;
        SignatureId = signatureId;
    }
}
