namespace Vallarix.LMS.LicenseManagement.Models
{
    using System.IO;
    using System.Text.Json;
    using Utilities.DotNet.Files;

    /// <summary>
    /// A class that wraps the access to the user configuration
    /// </summary>
    internal sealed class UserConfiguration
    {
        private const string DEFAULT_SERVER_URI = "license-server.example";
        private readonly string m_filename;

        /// <summary>
        /// Gets or sets the username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the URL of the license server
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appInfo">Application information object</param>
        internal UserConfiguration(ApplicationInfo appInfo)
        {
            this.m_filename = GetUserConfigFilename(appInfo);

            // With no file yet, defaults are used and nothing is written until Save is called.
            if (!File.Exists(m_filename))
            {
                Username = string.Empty;
                ServerUrl = DEFAULT_SERVER_URI;
                return;
            }
            
            // Malformed JSON throws from the deserializer; a literal "null" document is reported
            // as invalid data below.
            UserConfigFile? parsedConfigFile = JsonSerializer.Deserialize<UserConfigFile>(File.ReadAllText(m_filename));
            if (parsedConfigFile == null)
            {
                throw new InvalidDataException("Invalid user configuration file");
            }

            Username = parsedConfigFile.Username ?? string.Empty;
            // Missing values fall back to the defaults, so a partially written file still loads.
            ServerUrl = parsedConfigFile.ServerUrl ?? DEFAULT_SERVER_URI;
        }
        
        /// <summary>
        /// Saves the value of the user name and server URL, as settable
        /// </summary>
        public void Save()
        {
            var text = JsonSerializer.Serialize(new UserConfigFile
            {
                Username = this.Username,
                ServerUrl = this.ServerUrl
            },
            new JsonSerializerOptions
            {
                WriteIndented = true
            });

            // Creates the data folder when needed, since the configuration may be saved before
            // anything else exists.
            FileUtilities.EnsureFilePathIsAvailable(m_filename);
            File.WriteAllText(m_filename, text);
        }
        
        /// <summary>
        /// Gets the absolute path to the file that contains the user configuration
        /// </summary>
        /// <param name="appInfo">Application information object</param>
        /// <returns>The absolute path to the file that contains the user configuration</returns>
        private static string GetUserConfigFilename(ApplicationInfo appInfo) => Path.Combine(appInfo.DataFolder, "UserConfig.json");

        /// <summary>
        /// Serialization shape of UserConfig.json; renaming these properties breaks reading
        /// existing files.
        /// </summary>
        private sealed class UserConfigFile
        {
            // No initialisers: a value missing from the file reads as null and takes its default.
            public string? Username { get; set; }
            public string? ServerUrl { get; set; }
        }
    }
}
