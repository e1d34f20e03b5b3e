/*
 * Backs the license management dialog by exposing the features with valid licenses and two async
 * commands, one to log in and one to update licenses. The constructor fills the feature list from
 * the license store. OnLoaded starts an update when the user is already logged in. A login shows
 * the server connection dialog and, if it is confirmed, runs the same update. IsBusy blocks both
 * commands while work runs, and an update replaces the list's contents rather than the list
 * itself, so bindings keep the same collection.
 */
using Vallarix.LMS.LicenseManagement.Models;
using Vallarix.LMS.LicenseManagement.Views;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Utilities.DotNet.Collections.Observables;
using Utilities.DotNet.WPF.Commands;
using Utilities.DotNet.WPF.MVVM;

namespace Vallarix.LMS.LicenseManagement.ViewModels
{
    internal class LicenseManagementVM : MvvmDialogViewModel, INotifyPropertyChanged
    {
        /*
---------------------------------------------------------------
PUBLIC PROPERTIES
---------------------------------------------------------------
*/
        /// <summary>
        /// Gets a collection of the features for which there are valid licenses, as well as
        /// the associated license expiration date.
        /// </summary>
        public IObservableReadOnlyList<FeatureLicenseInfo> ValidFeatures { get { return m_validFeatures; } }

        #region UI Properties

        /// <summary>
        /// Not stored here, so a change is only reported when OnLogin raises it explicitly.
        /// </summary>
        public bool IsUserLoggedIn { get { return m_licenseManager.IsUserLoggedIn; } }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Notifications and command refreshes fire only when the value actually changes,
                // so a repeated true from a nested call is a no-op.
                if (_isBusy == value) return;
                _isBusy = value;
                // The command predicates read IsBusy, so they are re-queried before listeners see
                // the property change.
                OnIsBusyChanged();
                OnPropertyChanged();
            }
        }

        string _busyMessage;
        public string BusyMessage
        {
            get => _busyMessage;
            private set
            {
                // Two nulls compare equal, so clearing an already cleared message raises nothing.
                if (string.Equals(_busyMessage, value, StringComparison.Ordinal)) return;
                _busyMessage = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /*
        ---------------------------------------------------------------
        COMMANDS
        ---------------------------------------------------------------
        */
        #region COMMANDS

        public IDelegateCommand LoginCommand { get; }
        public IDelegateCommand UpdateLicensesCommand { get; }

        #endregion

        /*
        ---------------------------------------------------------------
        EVENTS
        ---------------------------------------------------------------
        */
        public event PropertyChangedEventHandler? PropertyChanged;

        /*
        ---------------------------------------------------------------
        PRIVATE MEMBERS
        ---------------------------------------------------------------
        */
        private readonly ObservableList<FeatureLicenseInfo> m_validFeatures = new();
        private readonly LicenseManager m_licenseManager;

        /*
        ---------------------------------------------------------------
        CONSTRUCTOR
        ---------------------------------------------------------------
        */

        internal LicenseManagementVM(LicenseManager licenseManager)
        {
            // A null manager fails at the LicenseStore read below.
            m_licenseManager = licenseManager;

            LoginCommand = new DelegateCommandAsync(OnLogin, CanLogin);
            UpdateLicensesCommand = new DelegateCommandAsync(OnUpdateLicenses, CanUpdateLicenses);

            // Populate the list of valid features.
            m_validFeatures.AddRange(m_licenseManager.LicenseStore.ValidFeatures);
        }

        /*
        ---------------------------------------------------------------
        PUBLIC METHODS
        ---------------------------------------------------------------
        */
        public override void OnLoaded()
        {
            if (IsUserLoggedIn)
            {
                // The update is queued on the dialog's dispatcher instead of running inside the
                // load handler, and its result is discarded. Errors are still reported because
                // OnUpdateLicenses catches them itself.
                _ = MvvmDialog!.Dispatcher.BeginInvoke(OnUpdateLicenses);
            }
        }

        // Logs into the license server to authenticate this node.
        // This uses the ServerConnectionDialog as UI for entering the credentials.
        private async Task OnLogin()
        {
            IsBusy = true;
            try
            {
                var dialog = new ServerConnectionDialog(Application.Current.MainWindow, m_licenseManager);

                // OnLoaded will show the login screen automatically.
                var result = dialog.ShowDialog();

                // Raised whatever the dialog returns, so the login-dependent bindings and the
                // update command's predicate are refreshed.
                OnPropertyChanged(nameof(IsUserLoggedIn));

                // After the ServerConnectionDialog is dismissed, update the relevant data
                if (result == true)
                {
                    // This nested call sets IsBusy to true again, which is a no-op, then sets it
                    // to false in its own finally. So IsBusy is already false before this method's
                    // finally runs.
                    await OnUpdateLicenses();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
        bool CanLogin() => !IsBusy;

        public async Task OnUpdateLicenses()
        {
            IsBusy = true;
            BusyMessage = "Updating Licenses...";
            try
            {
                // The list is only cleared after the update succeeds. On an exception the previous
                // entries stay and the error is shown in a message box.
                await m_licenseManager.UpdateLicenses();
                m_validFeatures.Clear();
                m_validFeatures.AddRange(m_licenseManager.LicenseStore.ValidFeatures);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Updating Licenses", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsBusy = false;
                // OnLogin sets no message, so during the login dialog itself BusyMessage stays
                // null.
                BusyMessage = null;
            }
        }
        /// <summary>
        /// Both conditions must hold. A logged-out user cannot update even when idle.
        /// </summary>
        bool CanUpdateLicenses() => !IsBusy && IsUserLoggedIn;

        private void OnIsBusyChanged()
        {
            // Both commands depend on IsBusy, so each must re-evaluate whether it can run.
            LoginCommand.RaiseCanExecuteChanged();
            UpdateLicensesCommand.RaiseCanExecuteChanged();
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
