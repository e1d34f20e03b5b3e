using System;
using System.Diagnostics.CodeAnalysis;

namespace Utilities.DotNet;

public static class UriUtilities
{
    /// <summary>
    /// Parses a server address; text without a scheme (e.g. example.com:7072) is taken as https.
    /// A missing port becomes <paramref name="requiredPort"/> and any other port is refused.
    /// </summary>
    /// <exception cref="UriFormatException">Thrown if the text is not an address</exception>
    /// <exception cref="ArgumentException">Thrown if the address names another port</exception>
    public static Uri ParseUri(String uriString, Int32 requiredPort)
    {
        if (!TryParseUri(uriString, out var uri))
        {
            throw new UriFormatException($"Invalid URI: '{uriString}'.");
        }
        if (uri.IsDefaultPort)
        {
            return new UriBuilder(uri) { Port = requiredPort }.Uri;
        }
        if (uri.Port != requiredPort)
        {
            throw new ArgumentException($"Port {uri.Port} is not supported: only {requiredPort} is supported.", nameof(uriString));
        }
        return uri;
    }

    /// <summary>
    /// As <see cref="ParseUri"/> without the port rule; false for empty or malformed text.
    /// </summary>
    public static Boolean TryParseUri(String? uriString, [NotNullWhen(true)] out Uri? uri)
    {
        uri = null;
        var text = uriString?.Trim();
        if (String.IsNullOrEmpty(text))
        {
            return false;
        }
        if (!text.Contains("://", StringComparison.Ordinal))
        {
            text = Uri.UriSchemeHttps + "://" + text;
        }
        return Uri.TryCreate(text, UriKind.Absolute, out uri) && !String.IsNullOrEmpty(uri.Host);
    }
}
