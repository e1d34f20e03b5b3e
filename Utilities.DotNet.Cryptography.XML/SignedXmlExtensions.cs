/*
 * Lets a SignedXml give its subject key identifier, as text or bytes, by passing its KeyInfo to
 * same-named extension methods.
 */
using System;
using System.Security.Cryptography.Xml;

namespace Utilities.DotNet.Cryptography.XML;

public static class SignedXmlExtensions
{
    public static String? GetSubjectKeyIdentifier(this SignedXml signedXml)
    {
        return signedXml.KeyInfo.GetSubjectKeyIdentifier();
    }
    /// <summary>
    /// A null signedXml throws NullReferenceException here when KeyInfo is read.
    /// </summary>
    public static ReadOnlyMemory<Byte>? GetSubjectKeyIdentifierBytes(this SignedXml signedXml)
    {
        return signedXml.KeyInfo.GetSubjectKeyIdentifierBytes();
    }
}
