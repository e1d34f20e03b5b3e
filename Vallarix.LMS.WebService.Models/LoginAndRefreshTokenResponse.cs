namespace Vallarix.LMS.WebService.Models;

/// <summary>
/// Result of a login or a token refresh: the token on success, else the error message.
/// </summary>
public class LoginAndRefreshTokenResponse
{
    public EBasicResponseType ResponseType { get; set; }

    public string ErrorMessage { get; set; }

    public string Token { get; set; }
}
