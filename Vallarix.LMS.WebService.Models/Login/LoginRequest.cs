namespace Vallarix.LMS.WebService.Models.Login;

/// <summary>
/// The credentials of a licence server user.
/// </summary>
public class LoginRequest
{
    public string Login { get; set; }

    public string Password { get; set; }
}
