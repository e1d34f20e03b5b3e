namespace Vallarix.LMS.LicenseManagement.Models
{
    using Vallarix.LMS.LicenseVerification;
    using System;

    /// <summary>
    /// A class that represents the information about a valid feature license
    /// </summary>
    internal class FeatureLicenseInfo
    {
        /// <summary>
        /// Gets the unique identifier of the feature
        /// </summary>
        public string FeatureId { get; }

        /// <summary>
        /// Gets the display name of the feature
        /// </summary>
        public string FeatureName { get; }

        /// <summary>
        /// Gets the date at which the license expires
        /// </summary>
        public DateTime ExpirationDate { get; }

        /// <summary>
        /// Gets the absolute path to the file with this license
        /// </summary>
        internal string FilePath { get; }

        /// <summary>
        /// Copied from the verified licence record so the signature used can be told apart per
        /// cached licence.
        /// </summary>
        internal string SignatureId { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath">File path to the license</param>
        /// <param name="featureName">The name of the feature</param>
        /// <param name="featureLicense">The license record</param>
        internal FeatureLicenseInfo(string filePath, string featureName, FeatureLicense featureLicense)
        {
            // Points at the cached .xlic file, which is deleted whenever this entry is removed
            // from the store.
            this.FilePath = filePath;
            FeatureId = featureLicense.FeatureId;
            FeatureName = featureName;
            // The licence lock end is exposed as the expiry date; the store compares this value to
            // decide which of two licences for one feature is kept.
            ExpirationDate = featureLicense.LockEnd;
            SignatureId = featureLicense.SignatureId;
        }
    }
}
