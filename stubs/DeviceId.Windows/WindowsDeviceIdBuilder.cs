// Stand-in for the NuGet packages DeviceId.Windows and DeviceId.Windows.Wmi, which are not served
// here: only the members LocalComputerInfo calls, on top of the DeviceId core. Values are read
// from WMI, so the components work on Windows only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using DeviceId.Components;

namespace DeviceId;

public static class WindowsDeviceIdBuilderExtensions
{
    /// <summary>
    /// Configures the Windows components, on Windows only; elsewhere the builder is left as it is.
    /// </summary>
    public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> configure)
    {
        if (OperatingSystem.IsWindows())
        {
            configure(new WindowsDeviceIdBuilder(builder));
        }
        return builder;
    }
}

/// <summary>
/// Adds components read from WMI to a <see cref="DeviceIdBuilder"/>.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsDeviceIdBuilder
{
    private readonly DeviceIdBuilder m_builder;

    public WindowsDeviceIdBuilder(DeviceIdBuilder builder)
    {
        m_builder = builder;
    }

    /// <summary>
    /// Adds the serial number of the motherboard.
    /// </summary>
    public WindowsDeviceIdBuilder AddMotherboardSerialNumber()
        => Add("MotherboardSerialNumber", () => string.Join(",", Query("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber")));

    /// <summary>
    /// Adds the serial number of the physical drive holding the system drive.
    /// </summary>
    public WindowsDeviceIdBuilder AddSystemDriveSerialNumber()
        => Add("SystemDriveSerialNumber", () =>
        {
            var systemDrive = Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";
            var serials = Query($"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{systemDrive}'}} WHERE AssocClass = Win32_LogicalDiskToPartition", "DeviceID")
                .SelectMany(partition => Query($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition", "SerialNumber"));
            return string.Join(",", serials.Select(s => s.Trim()).Distinct());
        });

    /// <summary>
    /// Adds the MAC addresses of the network adapters, sorted and separated by commas.
    /// </summary>
    /// <param name="excludeWireless">Leaves out wireless adapters</param>
    /// <param name="excludeNonPhysical">Leaves out adapters that are not physical</param>
    public WindowsDeviceIdBuilder AddMacAddressFromWmi(bool excludeWireless, bool excludeNonPhysical)
        => Add("MACAddress", () => string.Join(",", Query(
            "SELECT MACAddress, AdapterTypeId, PhysicalAdapter FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL",
            // Adapter type 9 is a wireless adapter.
            adapter => (excludeWireless && adapter["AdapterTypeId"] is ushort type && type == 9) ||
                       (excludeNonPhysical && adapter["PhysicalAdapter"] is not true)
                ? null
                : adapter["MACAddress"]?.ToString())
            .Order(StringComparer.Ordinal)));

    private WindowsDeviceIdBuilder Add(string name, Func<string> getValue)
    {
        m_builder.AddComponent(name, new DeviceIdComponent(getValue));
        return this;
    }

    private static List<string> Query(string query, string property)
        => Query(query, item => item[property]?.ToString());

    /// <summary>
    /// Runs a WMI query and keeps the non-empty values selected from its results.
    /// </summary>
    private static List<string> Query(string query, Func<ManagementBaseObject, string?> select)
    {
        var values = new List<string>();
        using var searcher = new ManagementObjectSearcher(query);
        using var results = searcher.Get();
        foreach (ManagementBaseObject item in results)
        {
            using (item)
            {
                if (select(item) is { Length: > 0 } value)
                {
                    values.Add(value);
                }
            }
        }
        return values;
    }
}
