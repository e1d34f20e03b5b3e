using Vallarix.LMS.WebService.Client.Processes;
using Vallarix.LMS.WebService.Models;
using Vallarix.LMS.WebService.Models.CheckLicenses;
using Vallarix.LMS.WebService.Models.Computers;
using Vallarix.LMS.WebService.Models.Login;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Utilities.DotNet;

namespace Vallarix.LMS.WebService.Client
{
    /// <summary>
    /// The client consuming the Vallarix Licences Management Service.  First create an instance of the client and then login to the
    /// service to perform tasks.
    /// </summary>
    /// <remarks>
    /// An API token must be obtained by logging in, that token then needs to be included in all other request.
    /// </remarks>
    public class ClmsClient
    {
        private readonly UrlConfiguration m_apiUrlConfig;

        /// <summary>
        /// The current token being used for authorization.
        /// </summary>
        public string Token
        {
            get => m_token;
            private set
            {
                m_token = value;
            }
        }
        private string m_token = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClmsClient" /> class.
        /// </summary>
        /// <param name="serverUrl">
        /// The URL string for the server being wrapped, port number and server name / IP address. Note only
        /// '7072' is currently supported as a port number.  e.g., example.com:7072
        /// </param>
        /// <param name="token">The token to initially use after the login process ('null' if not yet available).</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ClmsClient(string serverUrl, string? token = null)
        {
            m_apiUrlConfig = new UrlConfiguration(serverUrl);
            // A null token is accepted here, and every token-based call then throws until Login
            // succeeds.
            Token = token;
        }

        /// <summary>
        /// Login to the licenses management system using a login name and password.
        /// </summary>
        /// <param name="user">The login name for the licence server user (required).</param>
        /// <param name="password">The password for the licence server user (required).</param>
        /// <returns>
        /// An object containing either an authorization token or a failure message
        /// </returns>
        public async Task<LoginAndRefreshTokenResponse> Login(string user, string password)
        {
            var request = new LoginRequest { Login = user, Password = password };
            var response = await LoginProcess.Login(m_apiUrlConfig.LoginUrl, request);
            // Take in the token on success
            if (response.ResponseType == EBasicResponseType.Success)
            {
                // The token changes only on success, so a failed login leaves any earlier token in
                // use.
                Token = response.Token;
            }

            return response;
        }

        /// <summary>
        /// Get a new token using the current token (so the active user must still exist).
        /// </summary>
        /// <returns>
        /// An object containing either an authorization token or a failure message
        /// </returns>
        public async Task<LoginAndRefreshTokenResponse> RefreshToken()
        {
            // Throws before any request is sent when no token is held, so call Login first or pass
            // a token to the constructor. A failed refresh keeps the old token in place.
            ArgumentException.ThrowIfNullOrWhiteSpace(Token);

            // Refresh the token
            var response = await RefreshTokenProcess.RefreshToken(m_apiUrlConfig.RefreshTokenUrl, Token);
            if (response.ResponseType == EBasicResponseType.Success)
            {
                Token = response.Token;
            }

            return response;
        }

        /// <summary>
        /// Requests a list of licenses available to the client.
        /// </summary>
        /// <param name="request">The request object containing information about the requested licenses.</param>
        /// <returns>
        /// An object containing either a list of available licences or a failure message
        /// </returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<CheckLicensesResponse> CheckLicenses(CheckLicensesRequest request)
        {
            // Throws when no token is held. Errors from the server come back in the response
            // object instead of being thrown.
            ArgumentException.ThrowIfNullOrWhiteSpace(Token);

            return await CheckLicensesProcess.CheckLicenses(m_apiUrlConfig.CheckLicensesUrl, Token, request);
        }

        /// <summary>
        /// Register a new computer
        /// </summary>
        /// <param name="request">The request object containing the computer's required information.</param>
        /// <returns>
        /// An object containing either either data indicating a new computer profile has been created or a failure message.
        /// </returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<RegisterComputerResponse> RegisterComputer(RegisterComputerRequest request)
        {
            // Throws when no token is held. Server and network failures are returned as Failure
            // responses, not thrown.
            ArgumentException.ThrowIfNullOrWhiteSpace(Token);

            return await RegisterComputerProcess.RegisterComputer(m_apiUrlConfig.RegisterComputerUrl, Token, request);
        }

        /// <summary>
        /// Determines whether the service is online.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsServiceOnline()
        {
            // This check sends no token. An unreachable host counts as offline.
            using var httpClient = new HttpClient();
            try
            {
                var response = await httpClient.GetAsync(m_apiUrlConfig.RootUrl);

                // Any non-2xx status from the root URL, such as 404, counts as offline.
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}
