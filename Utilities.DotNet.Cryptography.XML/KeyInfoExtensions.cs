/*
 * Reads the subject key identifier from a KeyInfo's first X509Data clause, as text or raw bytes,
 * yielding null when either is absent.
 */
using System;
using System.Linq;
using System.Security.Cryptography.Xml;

namespace Utilities.DotNet.Cryptography.XML;

public static class KeyInfoExtensions
{
    public static String? GetSubjectKeyIdentifier(this KeyInfo keyInfo)
    {
        // Only the first X509Data clause and its first subject key identifier are read.
        Byte[]? ski = keyInfo.OfType<KeyInfoX509Data>().FirstOrDefault()?.SubjectKeyIds?.Cast<Byte[]>().FirstOrDefault();
        return ski?.ToHexString();
    }
    /// <summary>
    /// Same lookup as GetSubjectKeyIdentifier; the memory wraps the identifier array without
    /// copying it.
    /// </summary>
    public static ReadOnlyMemory<Byte>? GetSubjectKeyIdentifierBytes(this KeyInfo keyInfo)
    {
        Byte[]? ski = keyInfo.OfType<KeyInfoX509Data>().FirstOrDefault()?.SubjectKeyIds?.Cast<Byte[]>().FirstOrDefault();
        // The cast gives both branches a common nullable type.
        return ski != null ? new ReadOnlyMemory<Byte>(ski) : (ReadOnlyMemory<Byte>?)null;
    }
}
