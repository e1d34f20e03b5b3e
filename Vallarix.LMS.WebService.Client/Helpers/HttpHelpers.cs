/*
 * Turns the HttpRequestError carried by an HttpRequestException into a short readable message. The
 * request processes put it into a failed response's ErrorMessage instead of letting the exception
 * escape.
 */
using System.Net.Http;

namespace Vallarix.LMS.WebService.Client.Helpers;

internal static class HttpHelpers
{
    /// <summary>
    /// Each listed enum value maps to one fixed text. Any value not listed, such as
    /// HttpRequestError.Unknown, reaches the default and yields "Unknown error". For example, an
    /// unresolvable host gives NameResolutionError, which becomes "Server name could not be
    /// resolved".
    /// </summary>
    public static string HttpRequestErrorToString(HttpRequestError error)
    {
        // msg is set in every case, including the default, so it is always assigned before the
        // return.
        string msg;
        switch (error)
        {
            case HttpRequestError.NameResolutionError:
                msg = "Server name could not be resolved";
                break;
            case HttpRequestError.ConnectionError:
                msg = "Connection error";
                break;
            case HttpRequestError.SecureConnectionError:
                msg = "Secure connection error";
                break;
            case HttpRequestError.HttpProtocolError:
                msg = "HTTP protocol error";
                break;
            case HttpRequestError.ExtendedConnectNotSupported:
                msg = "Extended CONNECT not supported";
                break;
            case HttpRequestError.VersionNegotiationError:
                msg = "HTTP version negotiation error";
                break;
            case HttpRequestError.UserAuthenticationError:
                msg = "User authentication error";
                break;
            case HttpRequestError.ProxyTunnelError:
                msg = "Connection to the proxy tunnel failed";
                break;
            case HttpRequestError.InvalidResponse:
                msg = "Invalid or malformed response received";
                break;
            case HttpRequestError.ResponseEnded:
                msg = "Response ended prematurely";
                break;
            case HttpRequestError.ConfigurationLimitExceeded:
                msg = "Response exceeded a limit";
                break;
            default:
                msg = "Unknown error";
                break;
        }
        return msg;
    }
}
