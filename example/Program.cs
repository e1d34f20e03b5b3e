// Example: checks an application's features with the licence web service client.
// Usage: Example <server> <user> <password> <processor> <motherboard> <drive> <net-if-ids> <feature>...
using System;
using System.Linq;
using Vallarix.LMS.NodeInfo;
using Vallarix.LMS.WebService.Client;
using Vallarix.LMS.WebService.Models;
using Vallarix.LMS.WebService.Models.CheckLicenses;
using Vallarix.LMS.WebService.Models.Computers;

// The seven fixed arguments must be followed by at least one feature. With fewer than eight
// arguments, the usage text is printed and the program exits with 1.
if (args.Length < 8)
{
    Console.Error.WriteLine("Usage: Example <server> <user> <password> <processor> <motherboard> <drive> <net-if-ids> <feature>...");
    return 1;
}

// NodeId is null when the computer info is not valid (NodeInfoTests shows fewer than two usable
// components), so it is read with ?. here and again for the registration.
var computer = new ComputerInfo(args[3], args[4], args[5], args[6]);
var client = new ClmsClient(args[0]);

Console.WriteLine($"Service online: {await client.IsServiceOnline()}");
var login = await client.Login(args[1], args[2]);
Console.WriteLine($"Login: {login.ResponseType} {login.ErrorMessage}");
if (login.ResponseType != EBasicResponseType.Success)
{
    return 1;
}

// Every argument from index 7 on becomes one requested feature, for example "Example s u p cpu mb
// drv nics F1 F2" asks for F1 and F2.
var request = new CheckLicensesRequest
{
    VendorName = "ExampleVendor",
    AppId = "ExampleApp",
    RequestedFeatures = args.Skip(7).Select(f => new FeatureCheckRequest { FeatureId = f }).ToList(),
    NodeId = computer.NodeId?.EncodedValue
};
var check = await client.CheckLicenses(request);
Console.WriteLine($"Check licences: {check.ResponseType} {check.ErrorMessage}");

// An unknown computer is registered once and the same request is sent again. The second check runs
// even if registration failed, and its answer replaces the first.
if (check.ResponseType == ECheckLicensesResponseType.NodeUnknown)
{
    var register = await client.RegisterComputer(new RegisterComputerRequest
    {
        Name = Environment.MachineName,
        ProcessorId = computer.ProcessorId,
        MotherboardId = computer.MotherboardId,
        SystemDriveId = computer.SystemDriveId,
        NetIfIds = computer.NetIfIds,
        ComputerId = computer.NodeId?.EncodedValue
    });
    Console.WriteLine($"Register computer: {register.ResponseType} {register.ErrorMessage}");
    check = await client.CheckLicenses(request);
    Console.WriteLine($"Check licences: {check.ResponseType} {check.ErrorMessage}");
}

// FeaturesStatus can be null when the check is refused, so the loop falls back to an empty
// collection instead of throwing.
foreach (var feature in check.FeaturesStatus ?? [])
{
    Console.WriteLine($"Feature {feature.FeatureId}: {feature.Status}");
}
return 0;
