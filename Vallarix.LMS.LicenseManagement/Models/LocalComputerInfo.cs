namespace Vallarix.LMS.LicenseManagement.Models
{
    using Vallarix.LMS.NodeInfo;
    using DeviceId;
    using DeviceId.Encoders;
    using DeviceId.Formatters;
    using System;
    using System.Management;

    /// <summary>
    /// A class that gathers information about the current computer
    /// </summary>
    internal class LocalComputerInfo : ComputerInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalComputerInfo()
            : base(GetLocalProcessorId(), GetLocalMotherboardId(), GetLocalSystemDriveId(), GetLocalNetIfIds())
        {
        }

        /// <summary>
        /// Gets the unique identifier of the current system's processor
        /// </summary>
        /// <returns>The unique identifier the current system's processor</returns>
        /// <exception cref="InvalidOperationException">Thrown if the processor could not be found or the processor identifier is empty</exception>
        private static string GetLocalProcessorId()
        {
            // The first processor returned is used; a machine with no result, or with an empty id,
            // cannot build a fingerprint and throws.
            using (var mos = new ManagementObjectSearcher("Select ProcessorId From Win32_processor"))
            using (var moc = mos.Get())
            using (var moe = moc.GetEnumerator())
            {
                if (!moe.MoveNext())
                {
                    throw new InvalidOperationException("No processor found!");
                }
                // The enumerator's current item is disposed here, along with the searcher,
                // collection and enumerator above.
                using (var mo = moe.Current as ManagementObject)
                {
                    if (mo == null)
                    {
                        throw new InvalidOperationException("No processor found!");
                    }
                    var processorId = mo["ProcessorId"];
                    if (processorId == null)
                    {
                        throw new InvalidOperationException("No processor found!");
                    }
                    var id = processorId.ToString();
                    if (string.IsNullOrEmpty(id))
                    {
                        throw new InvalidOperationException("Invalid processor identifier!");
                    }

                    return id;
                }
            }
        }

        /// <summary>
        /// Gets the unique identifier of the current system's motherboard
        /// </summary>
        /// <returns>The unique identifier of the current system's motherboard</returns>
        private static string GetLocalMotherboardId()
        {
            // Plain-text encoding keeps the raw serial, so the fingerprint compares actual
            // hardware values rather than hashes.
            return new DeviceIdBuilder { Formatter = new StringDeviceIdFormatter(new PlainTextDeviceIdComponentEncoder()) }
                .OnWindows(win =>
                {
                    win.AddMotherboardSerialNumber();
                })
                .ToString();
        }

        /// <summary>
        /// Gets the unique identifier of the current system's system drive
        /// </summary>
        /// <returns>The unique identifier of the current system's system drive</returns>
        private static string GetLocalSystemDriveId()
        {
            return new DeviceIdBuilder { Formatter = new StringDeviceIdFormatter(new PlainTextDeviceIdComponentEncoder()) }
                .OnWindows(win =>
                {
                    win.AddSystemDriveSerialNumber();
                })
                .ToString();
        }

        /// <summary>
        /// Gets a composite unique identifier for the current system's network interfaces
        /// </summary>
        /// <returns>A composite unique identifier for the current system's network interfaces</returns>
        private static string GetLocalNetIfIds()
        {
            // Only configured on Windows; on other platforms the builder has no components and the
            // id string carries no hardware data.
            return new DeviceIdBuilder { Formatter = new StringDeviceIdFormatter(new PlainTextDeviceIdComponentEncoder()) }
                .OnWindows(win =>
                {
                    // The arguments are passed through to DeviceId as they stand; changing them
                    // changes the network part of the fingerprint and can invalidate cached
                    // licences.
                    win.AddMacAddressFromWmi(false, true);
                })
                .ToString();
        }
    }
}
