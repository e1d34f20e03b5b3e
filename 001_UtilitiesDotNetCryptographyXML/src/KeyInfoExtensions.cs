using System;
using System.Linq;
using System.Security.Cryptography.Xml;

namespace Utilities.DotNet.Cryptography.XML;

public static class KeyInfoExtensions
{
    public static String? GetSubjectKeyIdentifier(this KeyInfo keyInfo)
    {
        // Only the first X509Data clause and its first subject key identifier are read; a clause
        // present with an empty identifier list makes the index throw instead of returning null.
        Byte[]? ski = (Byte[]?)keyInfo.OfType<KeyInfoX509Data>().FirstOrDefault()?.SubjectKeyIds?[0];
        return ski?.ToHexString();
    }
    public static ReadOnlyMemory<Byte>? GetSubjectKeyIdentifierBytes(this KeyInfo keyInfo)
    {
        Byte[]? ski = (Byte[]?)keyInfo.OfType<KeyInfoX509Data>().FirstOrDefault()?.SubjectKeyIds?[0];
        return ski != null ? new ReadOnlyMemory<Byte>(ski) : (ReadOnlyMemory<Byte>?)null;
    }
}
