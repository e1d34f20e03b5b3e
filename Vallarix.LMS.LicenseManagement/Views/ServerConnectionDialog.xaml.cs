using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Vallarix.LMS.LicenseManagement.ViewModels;

namespace Vallarix.LMS.LicenseManagement.Views;

/// <summary>
/// Interaction logic for ServerConnectionDialog.xaml
/// </summary>
internal partial class ServerConnectionDialog
{
    public ServerConnectionDialog(Window owner, LicenseManager licenseManager) : base(new ServerConnectionVM(licenseManager))
    {
        InitializeComponent();
        // The owner is passed in by the caller, so the dialog can open over another dialog rather
        // than over the main window.
        Owner = owner;
    }

    /// <summary>
    /// The Enter key moves to the next field instead of reaching the dialog. Marking it handled
    /// keeps it from triggering a default button.
    /// </summary>
    private void OnUsernamePreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            ((TextBox)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            e.Handled = true;
        }
    }

    /// <summary>
    /// A PasswordBox cannot be bound, so each change hands the view model a new SecureString.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        ViewModel.Password = ((PasswordBox)sender).SecurePassword;
    }
}
