/*
 * Backs a login dialog for a license server: the user's name, password and server URL are bound to
 * properties whose setters re-evaluate whether the connect command may run. The constructor
 * prefills name and server from the license manager's user config. Running the command saves those
 * two values back to the config, logs in through a ClmsClient for the chosen server, and hands the
 * resulting token, or null on failure, to the license manager. It then closes the dialog with the
 * outcome. Server validation is shared by the command's enabled state and the IDataErrorInfo
 * indexer that drives binding error display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Vallarix.LMS.WebService.Client;
using Vallarix.LMS.WebService.Models;
using Utilities.DotNet;
using Utilities.DotNet.WPF.Commands;
using Utilities.DotNet.WPF.MVVM;

#nullable enable

namespace Vallarix.LMS.LicenseManagement.ViewModels
{
    internal class ServerConnectionVM : MvvmDialogViewModel, INotifyPropertyChanged, IDataErrorInfo
    {
        public IEnumerable<string> DefaultServers { get; } = new[] { "licensing.example", "licensing-test.example" };

        public string Username
        {
            get => m_username;
            set
            {
                if (string.Equals(m_username, value, StringComparison.Ordinal))
                    return;
                m_username = value;
                OnInputUpdated();
                OnPropertyChanged();
            }
        }
        private string m_username;

        public SecureString Password
        {
            get => m_password;
            set
            {
                // Compares by reference, so only assigning a different SecureString instance
                // raises the notifications.
                if (Equals(m_password, value))
                    return;
                m_password = value;
                OnInputUpdated();
                OnPropertyChanged();
            }
        }
        private SecureString m_password = new SecureString();
        private readonly LicenseManager m_licenseManager;

        public string Server
        {
            get => m_server;
            set
            {
                if (string.Equals(m_server, value, StringComparison.Ordinal))
                    return;
                m_server = value;
                OnInputUpdated();
                OnPropertyChanged();
            }
        }
        private string m_server;

        public bool IsAdvancedOptionsVisible
        {
            get => m_isAdvancedOptionsVisible;
            set
            {
                if (m_isAdvancedOptionsVisible == value)
                    return;
                m_isAdvancedOptionsVisible = value;
                OnPropertyChanged();
            }
        }
        private bool m_isAdvancedOptionsVisible;

        public IDelegateCommand ConnectCommand { get; }


        public ServerConnectionVM(LicenseManager licenseManager)
        {
            m_licenseManager = licenseManager;
            // Must be created before the property assignments below, since each input setter calls
            // OnInputUpdated, which dereferences ConnectCommand.
            ConnectCommand = new DelegateCommandAsync(OnConnect, CanConnect);

            Username = m_licenseManager.UserConfig.Username;
            Server = m_licenseManager.UserConfig.ServerUrl;
            IsAdvancedOptionsVisible = false;
        }


        private bool CanConnect()
        {
            return
                !string.IsNullOrEmpty(Username) &&
                Password.Length > 0 &&
                ValidateServer(Server) == null;
        }


        private async Task OnConnect()
        {
            // Save the username and server URL
            m_licenseManager.UserConfig.Username = Username;
            m_licenseManager.UserConfig.ServerUrl = Server;
            // Saved before the login attempt, so the entered name and server persist even when the
            // login fails.
            m_licenseManager.UserConfig.Save();

            // Perform the login
            var password = Password.ToPlainString();
            // A new client is built for the current Server on each attempt, and the plain-text
            // copy of the password is passed to this call alone.
            var result = await new ClmsClient(Server).Login(Username, password);

            // Check the result
            if (result.ResponseType == EBasicResponseType.Success)
            {
                m_licenseManager.SetAuthToken(result.Token);
                // Closing with true reports a successful login to whoever opened the dialog.
                MvvmDialog.Close(true);
            }
            else
            {
                // If the login failed, invalidate any existing auth token
                m_licenseManager.SetAuthToken(null);
                MessageBox.Show(result.ErrorMessage, "Login Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                // The message box is modal, so the dialog closes with false only after the user
                // dismisses the error.
                MvvmDialog.Close(false);
            }
        }


        private static string? ValidateServer(string? server)
        {
            if (!UriUtilities.TryParseUri(server, out var uri))
                return "Invalid server URL";
            if (uri.Scheme != Uri.UriSchemeHttps)
                return "Invalid server URL scheme";
            // The client takes no port but 7072, which a missing port becomes.
            if (!uri.IsDefaultPort && uri.Port != 7072)
                return "Invalid server port";
            return null;
        }


        /// <summary>
        /// Called by the three input setters so bound buttons re-query CanConnect.
        /// </summary>
        void OnInputUpdated()
        {
            ConnectCommand.RaiseCanExecuteChanged();
        }


        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Virtual so a derived view model can intercept every notification raised through the
        /// string overload.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion


        #region IDataErrorInfo Implementation

        /// <summary>
        /// There is no object-level error; validation is per property through the indexer.
        /// </summary>
        public string? Error => null;

        /// <summary>
        /// WPF treats an empty string as no error; only Server is validated, and other properties
        /// always report none.
        /// </summary>
        public string? this[string columnName] => columnName switch
        {
            nameof(Server) => ValidateServer(Server) ?? string.Empty,
            _ => string.Empty
        };

        #endregion
    }
}
