namespace Vallarix.LMS.LicenseManagement
{
    /// <summary>
    /// Delegate that notifies of the current state of a feature license changing from inactive to active (or back)
    /// </summary>
    /// <param name="isActive"><c>true</c> if the license is allowed to proceed; otherwise <c>false</c></param>
    public delegate void FeatureLicenseUpdatedEventHandler(string featureId, bool isActive);
}
