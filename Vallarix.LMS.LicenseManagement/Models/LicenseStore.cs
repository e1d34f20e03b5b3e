namespace Vallarix.LMS.LicenseManagement.Models
{
    using Vallarix.LMS.LicenseVerification;
    using Vallarix.LMS.NodeInfo;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using Utilities.DotNet;
    using Utilities.DotNet.Files;

    /// <summary>
    /// A class for managing feature licenses
    /// </summary>
    internal class LicenseStore
    {
        private readonly LicenseVerifier m_licenseVerifier;
        /// <summary>
        /// Holds at most one licence per feature id; only licences that verified and name a
        /// supported feature are ever added.
        /// </summary>
        private readonly Dictionary<string, FeatureLicenseInfo> m_validFeatures = new Dictionary<string, FeatureLicenseInfo>();
        private readonly Dictionary<string, string> m_supportedFeatures;
        private readonly ApplicationInfo m_appInfo;
        private readonly ComputerInfo m_computerInfo = new LocalComputerInfo();

        /// <summary>
        /// Gets a list of valid features
        /// </summary>
        public IEnumerable<FeatureLicenseInfo> ValidFeatures => m_validFeatures.Values;

        /// <summary>
        /// Gets a list of features, along with information on whether they have valid licenses
        /// </summary>
        public IEnumerable<(string FeatureId, FeatureLicenseInfo? Info)> Features
        {
            get
            {
                foreach (var f in m_supportedFeatures.Keys)
                {
                    FeatureLicenseInfo? info = m_validFeatures.GetValueOrDefault(f);
                    yield return (f, info);
                }
            }
        }

        /// <summary>
        /// Gets an object reference that contains information about the current computer
        /// </summary>
        public ComputerInfo ComputerInfo => m_computerInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appInfo">The application information</param>
        /// <param name="features">The list of features supported by this application</param>
        internal LicenseStore(ApplicationInfo appInfo, IEnumerable<(string FeatureId, string FeatureName)> features)
        {
            // Empty or whitespace-only names are rejected up front. A null name would throw here
            // as well, and duplicate feature ids make ToDictionary below throw.
            if (features.Any(f => string.IsNullOrEmpty(f.FeatureName.Trim())))
            {
                throw new ArgumentException("Feature names cannot be empty");
            }
            m_appInfo = appInfo;
            m_supportedFeatures = features.ToDictionary(f => f.FeatureId, f => f.FeatureName);
            var certificates = LoadCertificates();
            m_licenseVerifier = new LicenseVerifier(certificates);
            // Certificates must be loaded before the verifier is built, and the verifier before
            // cached licences are read, because loading checks every cached file.
            LoadLicenses();
        }

        /// <summary>
        /// Checks whether a feature is available
        /// </summary>
        /// <param name="featureId">Identifier of the targeted feature</param>
        /// <returns><c>true</c> if the feature is available; otherwise <c>false</c></returns>
        internal bool HasValidFeature(string featureId)
            => m_validFeatures.ContainsKey(featureId);

        /// <summary>
        /// Adds a feature license to the store
        /// </summary>
        /// <param name="licenseText">The text of the license</param>
        /// <param name="expectedFeatureId">The identifier of the expected feature</param>
        internal void AddFeatureLicense(string licenseText, string expectedFeatureId)
        {
            // Remove existing license for this feature, if any
            this.DeleteFeatureLicense(expectedFeatureId);

            // Verify license validity
            var license = m_licenseVerifier.VerifyLicense(licenseText, m_computerInfo, out _);
            // The old licence for this feature is already deleted at this point, so a rejected
            // licence text leaves the feature without any licence.
            if (license == null)
            {
                throw new InvalidOperationException("Invalid license");
            }
            // Guards against a valid licence for some other feature being installed under the
            // requested id.
            if (license.FeatureId != expectedFeatureId)
            {
                throw new InvalidOperationException("Mismatch between expected and actual license identifier");
            }
            if (!m_supportedFeatures.ContainsKey(expectedFeatureId))
            {
                throw new InvalidOperationException("Invalid feature");
            }

            // Save the license
            string filePath = this.SaveLicense(licenseText, license.LicenseId);

            // Add to the list of valid licences
            this.AddLicense(filePath, license);
        }

        /// <summary>
        /// Deletes a feature license
        /// </summary>
        /// <param name="featureId">The identifier of the feature</param>
        /// <returns><c>true</c> if the license was found and successfully removed; otherwise <c>false</c></returns>
        internal bool DeleteFeatureLicense(string featureId)
        {
            // Returns false when there is no entry for the feature, so deleting twice is harmless.
            var feature = m_validFeatures.GetValueOrDefault(featureId);
            if (feature != null)
            {
                // Remove from list of valid features
                m_validFeatures.Remove(featureId);

                // Remove the underlying file
                File.Delete(feature.FilePath);

                // Successful
                return true;
            }

            // Unsuccessful
            return false;
        }

        /// <summary>
        /// Loads the certificates embedded as resources in this assembly
        /// </summary>
        /// <returns>The list of certificates</returns>
        private static IEnumerable<X509Certificate2> LoadCertificates()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Both production and test root and signing certificates are trusted; a missing
            // resource throws and stops the store from being built.
            return new List<X509Certificate2>()
            {
                LoadCertificateFromResource(assembly, "Root.cer"),
                LoadCertificateFromResource(assembly, "Signing.cer"),
                LoadCertificateFromResource(assembly, "Test.Root.cer"),
                LoadCertificateFromResource(assembly, "Test.Signing.cer"),
            };
        }

        /// <summary>
        /// Loads the certificate that must exist in an embedded resource with the specified name inside the specified .NET assembly
        /// </summary>
        /// <param name="assembly">The .NET assembly containing the certificate</param>
        /// <param name="resourceName">The name of the resource containing the certificate, relative to the assembly's resources folder</param>
        /// <returns>The certificate</returns>
        /// <exception cref="InvalidOperationException">Thrown if the expected resource is not found or cannot be read</exception>
        private static X509Certificate2 LoadCertificateFromResource(Assembly assembly, string resourceName)
        {
            // Embedded resource names are prefixed by the assembly name and folder, e.g.
            // "MyAssembly.Resources.Root.cer".
            var fullResourceName = $"{assembly.GetName().Name}.Resources.{resourceName}";
            using (var resourceStream = assembly.GetManifestResourceStream(fullResourceName))
            {
                if (resourceStream == null)
                {
                    throw new InvalidOperationException($"Resource '{resourceName}' not found.");
                }
                var length = (int)resourceStream.Length;
                var resourceData = new byte[length];
                // A single Read may return fewer bytes than asked; a short read is treated as an
                // error rather than retried.
                if (resourceStream.Read(resourceData, 0, length) != length)
                {
                    throw new InvalidOperationException($"Error reading certificate data from resource '{resourceName}'.");
                }
                return X509CertificateLoader.LoadCertificate(resourceData);
            }
        }

        /// <summary>
        /// Loads the existing client licenses from the configuration directory
        /// </summary>
        private void LoadLicenses()
        {
            string licensesCacheDir = LicensesCacheDir;

            // On first run no cache folder exists and no licences are loaded.
            if (Directory.Exists(licensesCacheDir))
            {
                // Get a list of existing local license files
                IEnumerable<string> licenseFiles = Directory.EnumerateFiles(licensesCacheDir, "*.xlic");

                // Try and load local licenses
                licenseFiles.ForEach(LoadLicense);
            }
        }

        /// <summary>
        /// Loads a local license if possible, removes it from the cache if not
        /// </summary>
        /// <param name="filePath">Path to the local license file</param>
        private void LoadLicense(string filePath)
        {
            // Load license file
            string licenseText = File.ReadAllText(filePath);

            // Verify license
            var license = m_licenseVerifier.VerifyLicense(licenseText, m_computerInfo, out _);
            // Cached files that no longer verify, for example on different hardware, are deleted
            // so they are not checked again on every start.
            if (license == null)
            {
                // Invalid licenses can simply be ignored and deleted
                File.Delete(filePath);
                return;
            }

            // Add license to the list of valid features
            if (!AddLicense(filePath, license))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Adds a new <see cref="FeatureLicense"/> to the list of valid licenses
        /// </summary>
        /// <param name="filePath">The file path to the license</param>
        /// <param name="featureLicense">The license</param>
        /// <returns><c>true</c> if the license is accepted as a new feature addition; otherwise <c>false</c></returns>
        private bool AddLicense(string filePath, FeatureLicense featureLicense)
        {
            string? featureName = m_supportedFeatures.GetValueOrDefault(featureLicense.FeatureId);
            if (featureName == null)
            {
                return false;
            }

            // Replace existing license if the new one is for a greater duration
            FeatureLicenseInfo? existingFeature = m_validFeatures.GetValueOrDefault(featureLicense.FeatureId);
            if (existingFeature != null)
            {
                // On equal expiry the newer licence replaces the existing one; only a strictly
                // later existing expiry is kept.
                if (existingFeature.ExpirationDate > featureLicense.LockEnd)
                {
                    // Keep existing license
                    return false;
                }

                // Add feature and remove existing license
                this.DeleteFeatureLicense(featureLicense.FeatureId);
            }

            // Add new feature to the list of valid features
            m_validFeatures[featureLicense.FeatureId] = new FeatureLicenseInfo(filePath, featureName, featureLicense);

            // Success
            return true;
        }

        /// <summary>
        /// Saves a license to a file
        /// </summary>
        /// <param name="text">The contents of the new file</param>
        /// <param name="fileId">The license identifier (used to determine the file name)</param>
        /// <returns>The absolute path to the license file</returns>
        private string SaveLicense(string text, string fileId)
        {
            var filePath = Path.Combine(LicensesCacheDir, $"{fileId}.xlic");
            FileUtilities.EnsureFilePathIsAvailable(filePath);
            File.WriteAllText(filePath, text);
            return filePath;
        }

        /// <summary>
        /// Gets the name of the folder in which the licenses are cached
        /// </summary>
        private string LicensesCacheDir => Path.Combine(m_appInfo.DataFolder, "LicensesCache");
    }
}
