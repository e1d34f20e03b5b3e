using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Utilities.DotNet.Cryptography.XML;
using Vallarix.LMS.NodeInfo;

namespace Vallarix.LMS.LicenseVerification;

/// <summary>
/// Checks signed licence documents against a set of trusted certificates.
/// </summary>
/// <remarks>
/// A licence is an XML document holding LicenseId, FeatureId, NodeId (Base64) and LockEnd
/// elements, with an enveloped signature whose key information names the signing certificate by
/// its subject key identifier.
/// </remarks>
public class LicenseVerifier
{
    private readonly List<X509Certificate2> m_certificates;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="certificates">The signing certificates and the self-signed roots they chain to</param>
    public LicenseVerifier(IEnumerable<X509Certificate2> certificates)
    {
        m_certificates = certificates.ToList();
    }

    /// <summary>
    /// Verifies a licence for the given computer at the current time.
    /// </summary>
    /// <param name="licenseText">The licence document</param>
    /// <param name="nodeInfo">The computer the licence must be bound to</param>
    /// <param name="error">The reason for refusing the licence, or null</param>
    /// <returns>The licence record if it is valid; otherwise null</returns>
    public FeatureLicense? VerifyLicense(string licenseText, INodeInfo nodeInfo, out string? error)
    {
        var document = new XmlDocument { PreserveWhitespace = true };
        try
        {
            document.LoadXml(licenseText);
        }
        catch (XmlException)
        {
            return Refuse("The licence is not valid XML.", out error);
        }

        var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
        if (signatures.Count != 1)
        {
            return Refuse("The licence must hold exactly one signature.", out error);
        }
        var signedXml = new SignedXml(document);
        try
        {
            signedXml.LoadXml((XmlElement)signatures[0]!);
        }
        catch (CryptographicException)
        {
            return Refuse("The licence signature is malformed.", out error);
        }

        var keyId = signedXml.GetSubjectKeyIdentifier();
        var certificate = m_certificates.FirstOrDefault(c =>
            keyId != null && string.Equals(c.Extensions.OfType<X509SubjectKeyIdentifierExtension>().FirstOrDefault()?.SubjectKeyIdentifier, keyId, StringComparison.OrdinalIgnoreCase));
        if (certificate == null)
        {
            return Refuse("The licence is not signed by a trusted certificate.", out error);
        }
        if (!ChainsToTrustedRoot(certificate))
        {
            return Refuse("The signing certificate does not chain to a trusted root.", out error);
        }
        // The one reference must be the whole document, so the signature covers the licence itself.
        if (signedXml.SignedInfo?.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]!).Uri != "" ||
            !signedXml.CheckSignature(certificate, true))
        {
            return Refuse("The licence signature is not valid.", out error);
        }

        var root = document.DocumentElement!;
        var licenseId = root["LicenseId"]?.InnerText;
        var featureId = root["FeatureId"]?.InnerText;
        var nodeId = root["NodeId"]?.InnerText;
        var lockEndText = root["LockEnd"]?.InnerText;
        if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(featureId) || lockEndText == null ||
            !DateTime.TryParse(lockEndText, null, System.Globalization.DateTimeStyles.RoundtripKind, out var lockEnd))
        {
            return Refuse("The licence is incomplete.", out error);
        }
        if (!nodeInfo.IsValid || nodeInfo.NodeId == null || nodeInfo.NodeId.EncodedValue != nodeId)
        {
            return Refuse("The licence is for another computer.", out error);
        }
        if (lockEnd.ToUniversalTime() < DateTime.UtcNow)
        {
            return Refuse("The licence has expired.", out error);
        }

        error = null;
        var signatureId = Convert.ToHexString(SHA256.HashData(signedXml.SignatureValue!), 0, 8);
        return new FeatureLicense(licenseId, featureId, lockEnd, signatureId);
    }

    /// <summary>
    /// Builds the chain against the self-signed certificates handed in, with no revocation look-up.
    /// </summary>
    private bool ChainsToTrustedRoot(X509Certificate2 certificate)
    {
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        foreach (var c in m_certificates)
        {
            if (c.SubjectName.RawData.AsSpan().SequenceEqual(c.IssuerName.RawData))
            {
                chain.ChainPolicy.CustomTrustStore.Add(c);
            }
            else
            {
                chain.ChainPolicy.ExtraStore.Add(c);
            }
        }
        return chain.Build(certificate);
    }

    private static FeatureLicense? Refuse(string reason, out string? error)
    {
        error = reason;
        return null;
    }
}
