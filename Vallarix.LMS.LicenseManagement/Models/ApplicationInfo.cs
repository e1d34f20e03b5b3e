namespace Vallarix.LMS.LicenseManagement.Models
{
    using System;
    using System.IO;

    /// <summary>
    /// Model for the application information, used to build configuration file paths, identify the client, etc.
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>
        /// Name of the application vendor, used to build a section of the configuration folder path
        /// </summary>
        public string VendorName { get; }

        /// <summary>
        /// Application identifier used with the license server
        /// </summary>
        public string AppId { get; }

        /// <summary>
        /// Gets the folder in which the configuration and cached data files are to be stored
        /// </summary>
        public string DataFolder { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vendorName">Name of the vendor of this application</param>
        /// <param name="appId">The name for this application</param>
        public ApplicationInfo(string vendorName, string appId)
        {
            this.VendorName = vendorName;
            this.AppId = appId;
            // Each app gets its own folder under the per-user local data folder, e.g. vendor
            // "Acme" and app "Tool" give "<LocalAppData>\CLMS-TEST\Acme\Tool". The token, user
            // config and licence cache all live here, so changing any segment makes existing
            // cached data invisible.
            this.DataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "CLMS-TEST",
                VendorName,
                AppId);
        }
    }
}
