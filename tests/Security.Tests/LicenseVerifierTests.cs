/*
 * Makes throwaway RSA certificates once per class: a self-signed CA issuer, a signer issued by it,
 * and an unrelated self-signed certificate. It then builds small licence XML documents, with or
 * without an enveloped signature from the signer. Each test hands LicenseVerifier a chosen set of
 * certificates and expects VerifyLicense to return null with one exact error text, covering in
 * turn malformed XML, a missing signature, an unknown signer and a signer whose issuer was not
 * given.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Vallarix.LMS.LicenseVerification;
using Vallarix.LMS.NodeInfo;
using Xunit;

namespace Security.Tests;

/// <summary>
/// Refusals only: the throwaway keys made here live in this class, and no licence they sign is accepted.
/// </summary>
public class LicenseVerifierTests
{
    private static readonly ComputerInfo s_computer = new("cpu", "board", "drive", "aa:01");
    private static readonly X509Certificate2 s_issuer = CreateCertificate("Throwaway Issuer", null);
    /// <summary>
    /// Static fields initialize in textual order, so s_issuer already exists when the signer is
    /// created from it.
    /// </summary>
    private static readonly X509Certificate2 s_signer = CreateCertificate("Throwaway Signer", s_issuer);
    private static readonly X509Certificate2 s_other = CreateCertificate("Throwaway Other", null);

    [Fact]
    public void VerifyLicense_RefusesTextThatIsNotXml()
    {
        AssertRefused(new LicenseVerifier([s_signer]), "not a licence", "The licence is not valid XML.");
    }

    [Fact]
    public void VerifyLicense_RefusesALicenceWithoutSignature()
    {
        AssertRefused(new LicenseVerifier([s_signer]), CreateLicense(null), "The licence must hold exactly one signature.");
    }

    [Fact]
    public void VerifyLicense_RefusesASignerThatWasNotHandedIn()
    {
        // Only s_other is trusted here, so the signer named by the licence's subject key
        // identifier cannot be found.
        AssertRefused(new LicenseVerifier([s_other]), CreateLicense(s_signer), "The licence is not signed by a trusted certificate.");
    }

    [Fact]
    public void VerifyLicense_RefusesASignerWhoseIssuerIsNotATrustedRoot()
    {
        // The signer itself is handed in, but its issuer is not. s_other is self-signed but did
        // not issue it, so the chain cannot reach a trusted root.
        AssertRefused(new LicenseVerifier([s_signer, s_other]), CreateLicense(s_signer), "The signing certificate does not chain to a trusted root.");
    }

    private static void AssertRefused(LicenseVerifier verifier, string licenseText, string reason)
    {
        Assert.Null(verifier.VerifyLicense(licenseText, s_computer, out var error));
        Assert.Equal(reason, error);
    }

    private static X509Certificate2 CreateCertificate(string name, X509Certificate2? issuer)
    {
        var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        // Only the self-signed certificates are marked as a CA. The extension is critical and sets
        // no path length limit.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(issuer == null, false, 0, true));
        var notBefore = DateTimeOffset.UtcNow.AddDays(-1);
        // A certificate issued by s_issuer ends when its issuer ends, because
        // CertificateRequest.Create throws if notAfter is later than the issuer's NotAfter.
        var notAfter = issuer?.NotAfter ?? DateTimeOffset.UtcNow.AddDays(1);
        return issuer == null
            ? request.CreateSelfSigned(notBefore, notAfter)
            : request.Create(issuer, notBefore, notAfter, [1, 2, 3, 4]).CopyWithPrivateKey(key);
    }

    private static string CreateLicense(X509Certificate2? signer)
    {
        var document = new XmlDocument { PreserveWhitespace = true };
        // The node id is s_computer's, the same computer every test passes to VerifyLicense.
        document.LoadXml($"<License><LicenseId>L1</LicenseId><FeatureId>F1</FeatureId><NodeId>{s_computer.NodeId.EncodedValue}</NodeId><LockEnd>2100-01-01T00:00:00Z</LockEnd></License>");
        if (signer != null)
        {
            var signedXml = new SignedXml(document) { SigningKey = signer.GetRSAPrivateKey() };
            // The empty URI signs the whole document, and the enveloped transform leaves out the
            // Signature element, so appending it afterwards does not break the digest.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            var x509Data = new KeyInfoX509Data();
            // KeyInfo carries only the subject key identifier, not the certificate, so the
            // verifier has to match the signer among the certificates it was given.
            x509Data.AddSubjectKeyId(signer.Extensions.OfType<X509SubjectKeyIdentifierExtension>().Single().SubjectKeyIdentifier!);
            signedXml.KeyInfo.AddClause(x509Data);
            signedXml.ComputeSignature();
            document.DocumentElement!.AppendChild(document.ImportNode(signedXml.GetXml(), true));
        }
        return document.OuterXml;
    }
}
