namespace Vallarix.LMS.WebService.Models.Computers;

/// <summary>
/// Result of a computer registration.
/// </summary>
public class RegisterComputerResponse
{
    public EBasicResponseType ResponseType { get; set; }

    public string ErrorMessage { get; set; }
}
