/*
 * Tests the SignedXml extension methods that read the subject key identifier from the first
 * X509Data clause of KeyInfo, either as hex text or as bytes. A KeyInfo with no X509Data clause,
 * or with an X509Data clause that holds no identifiers, gives null from both.
 */
using System.Security.Cryptography.Xml;
using Utilities.DotNet.Cryptography.XML;
using Xunit;

namespace Security.Tests;

public class SignerKeyIdTests
{
    [Fact]
    public void GetSubjectKeyIdentifier_ReadsTheX509DataClause()
    {
        var x509Data = new KeyInfoX509Data();
        x509Data.AddSubjectKeyId(new byte[] { 0x0A, 0xB1, 0xFF });
        var signedXml = new SignedXml();
        signedXml.KeyInfo.AddClause(x509Data);

        // Each byte becomes two upper-case hex digits, keeping the leading zero, so 0A B1 FF reads
        // "0AB1FF".
        Assert.Equal("0AB1FF", signedXml.GetSubjectKeyIdentifier());
        Assert.Equal(new byte[] { 0x0A, 0xB1, 0xFF }, signedXml.GetSubjectKeyIdentifierBytes()!.Value.ToArray());
    }

    [Fact]
    public void GetSubjectKeyIdentifier_WithoutX509DataOrIdentifiers_IsNull()
    {
        var signedXml = new SignedXml();
        signedXml.KeyInfo.AddClause(new KeyInfoName("signer"));

        Assert.Null(signedXml.GetSubjectKeyIdentifier());
        Assert.Null(signedXml.GetSubjectKeyIdentifierBytes());

        var x509Data = new KeyInfoX509Data();
        x509Data.AddSubjectKeyId(new byte[] { 0x0A });
        // Clearing the list after adding one identifier leaves an X509Data clause with no
        // identifiers.
        x509Data.SubjectKeyIds!.Clear();
        signedXml.KeyInfo.AddClause(x509Data);

        Assert.Null(signedXml.GetSubjectKeyIdentifier());
        Assert.Null(signedXml.GetSubjectKeyIdentifierBytes());
    }
}
