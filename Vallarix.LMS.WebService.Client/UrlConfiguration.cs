using System;
using Utilities.DotNet;

namespace Vallarix.LMS.WebService.Client;

/// <summary>
/// Builds every endpoint from a single root URL that is parsed once and fixed to port 7072.
/// </summary>
internal class UrlConfiguration
{
    /// <summary>
    /// Gets the root URL, the root path for the web client service (http://{{IP or name}}:{{port #}}).
    /// </summary>
    public Uri RootUrl { get; }

    /// <summary>
    /// Gets the login URL path (http://localhost:7072/Account).
    /// </summary>
    public Uri LoginUrl => new (RootUrl, "Account");

    /// <summary>
    /// Gets the refresh token URL path (http://localhost:7072/Account/RefreshToken).
    /// </summary>
    public Uri RefreshTokenUrl => new(RootUrl, "Account/RefreshToken");

    /// <summary>
    /// Gets the check licenses URL path (http://localhost:7072/License).
    /// </summary>
    public Uri CheckLicensesUrl => new(RootUrl, "License");

    /// <summary>
    /// Gets the register computer URL.
    /// </summary>
    public Uri RegisterComputerUrl => new(RootUrl, "Computer/Register");

    /// <summary>
    /// Initializes a new instance of the <see cref="UrlConfiguration" /> class.
    /// </summary>
    /// <param name="rootUrl">
    /// The URL string for the server being wrapped, port number and server name / IP address. Note only
    /// '7072' is currently supported as a port number.  e.g., example.com:7072
    /// </param>
    public UrlConfiguration(string rootUrl)
    {
        // The required port is enforced during parsing, so any other port fails here and the
        // client is never built.
        RootUrl = UriUtilities.ParseUri(rootUrl, requiredPort: 7072);
    }
}
