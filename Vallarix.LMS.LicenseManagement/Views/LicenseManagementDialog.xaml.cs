/*
 * Code-behind for the license management window: builds its view model from the manager and makes
 * the application's main window its owner.
 */
using System.Windows;
using Vallarix.LMS.LicenseManagement.ViewModels;

namespace Vallarix.LMS.LicenseManagement.Views;

/// <summary>
/// Interaction logic for LicenseManagementDialog.xaml
/// </summary>
internal partial class LicenseManagementDialog
{
    public LicenseManagementDialog(LicenseManager licenseManager) : base(new LicenseManagementVM(licenseManager))
    {
        InitializeComponent();
        Title += " (TEST)";
        Owner =  Application.Current.MainWindow;
    }
}
