namespace Vallarix.LMS.WebService.Models.Computers;

/// <summary>
/// The components of a computer and the node id computed from them.
/// </summary>
public class RegisterComputerRequest
{
    public string Name { get; set; }

    public string ProcessorId { get; set; }

    public string MotherboardId { get; set; }

    public string SystemDriveId { get; set; }

    public string NetIfIds { get; set; }

    /// <summary>
    /// The node id as Base64 text.
    /// </summary>
    public string ComputerId { get; set; }
}
