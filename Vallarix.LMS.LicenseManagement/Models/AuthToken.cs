namespace Vallarix.LMS.LicenseManagement.Models
{
    using Vallarix.LMS.LicenseManagement;
    using System.IO;
    using System.Text.Json;
    using Utilities.DotNet;
    using Utilities.DotNet.Files;

    /// <summary>
    /// A class that wraps the access to the user's authorization token
    /// </summary>
    internal sealed class AuthToken
    {
        private readonly string m_filename;
        private string? m_value;

        /// <summary>
        /// Gets or sets the value of the authorization token
        /// </summary>
        public string? Value
        {
            get => m_value;
            set
            {
                // Writing only on change avoids touching the file when the same value is assigned
                // again. Setting null deletes the stored file instead of writing it.
                if (value != m_value)
                {
                    m_value = value;
                    Save();
                }
            }
        }

        /// <summary>
        /// Gets whether the user is in possession of a valid authorization token
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Value);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appInfo">Application information object</param>
        internal AuthToken(ApplicationInfo appInfo)
        {
            this.m_filename = GetStorageFilename(appInfo);
            if (File.Exists(m_filename))
            {
                // The token is read once at construction; later changes to the file on disk are
                // not picked up by this instance.
                this.m_value = File.ReadAllText(m_filename);
            }
        }

        /// <summary>
        /// Saves the value of the token, or deletes the stored token if there is none
        /// </summary>
        private void Save()
        {
            // Null means "signed out" and removes the file; an empty string is written as an empty
            // file and reads back as an empty, invalid token.
            if (Value == null)
            {
                DeleteFile();
            }
            else
            {
                SaveFile(Value);
            }
        }

        private void DeleteFile()
        {
            if (File.Exists(m_filename))
            {
                File.Delete(m_filename);
            }
        }

        private void SaveFile(string value)
        {
            // The data folder may not exist yet on first run, so the path is prepared before
            // writing.
            FileUtilities.EnsureFilePathIsAvailable(m_filename);
            File.WriteAllText(m_filename, value);
        }

        /// <summary>
        /// Gets the absolute path to the file that contains the authorization token
        /// </summary>
        /// <param name="appInfo">Application information object</param>
        /// <returns>The absolute path to the file that contains the authorization token</returns>
        private static string GetStorageFilename(ApplicationInfo appInfo) => Path.Combine(appInfo.DataFolder, "AuthToken");
    }
}
