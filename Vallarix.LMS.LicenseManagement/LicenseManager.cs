/*
 * Keeps an application's feature licenses in step with a license server. The constructor builds
 * the local store, user settings and auth token, then starts a background loop. Every refresh
 * interval, the loop renews the token and sends the stored features to the server. Depending on
 * the reply, it registers this computer, stores activated licenses or deletes deactivated ones,
 * raising FeatureLicenseUpdated when a license is stored or removed. UpdateLicenses lets callers
 * force an update, joining a run already in progress. Showing the management dialog stops the loop
 * first and restarts it after the dialog closes.
 */
using Vallarix.LMS.LicenseManagement.Models;
using Vallarix.LMS.LicenseManagement.Views;
using Vallarix.LMS.NodeInfo;
using Vallarix.LMS.WebService.Client;
using Vallarix.LMS.WebService.Models;
using Vallarix.LMS.WebService.Models.CheckLicenses;
using Vallarix.LMS.WebService.Models.Computers;
using Utilities.DotNet.Exceptions;

namespace Vallarix.LMS.LicenseManagement;

public class LicenseManager
{
    /// <summary>
    /// The interval is in minutes, because WaitRefreshIntervalAsync passes it to
    /// TimeSpan.FromMinutes, so the default is one hour.
    /// </summary>
    public const int DEFAULT_REFRESH_INTERVAL = 60;

    private readonly AuthToken m_authToken;
    /// <summary>
    /// A value of zero or less stops StartRefreshTask from ever starting the background loop.
    /// </summary>
    private readonly int       m_refreshInterval;

    private Task?                    m_refreshTask;
    private CancellationTokenSource? m_refreshTaskCancelTokenSource;
    /// <summary>
    /// Each loop run clears this at its start and sets it to the exception message if the token
    /// refresh or license update fails; UpdateLicenses rethrows it to a caller that joined that
    /// run.
    /// </summary>
    private string?                  m_refreshTaskErrorMessage;
    /// <summary>
    /// StopRefreshTask sets this while the old loop winds down, and DoStartRefreshTask awaits it
    /// before creating a new loop.
    /// </summary>
    private Task?                    m_waitRefreshTaskStopTask;
    /// <summary>
    /// This is non-null only while a loop run is in progress, so UpdateLicenses can await it
    /// instead of starting a second update alongside it.
    /// </summary>
    private Task?                    m_updateTask;

    #region Events

    public event FeatureLicenseUpdatedEventHandler? FeatureLicenseUpdated;

    #endregion

    #region Initialization

    public LicenseManager(string vendorName, string appId, IEnumerable<(string, string)> features, int refreshInterval = DEFAULT_REFRESH_INTERVAL)
    {
        m_refreshInterval = refreshInterval;

        ApplicationInfo = new ApplicationInfo(vendorName, appId);
        LicenseStore = new LicenseStore(ApplicationInfo, features);
        UserConfig = new UserConfiguration(ApplicationInfo);
        m_authToken = new AuthToken(ApplicationInfo);

        // Passing false means that, with a valid stored token, the first license update starts
        // right away rather than after one interval.
        StartRefreshTask(false);
    }

    #endregion

    #region Feature check

    public bool CheckFeature(string featureId)
    {
        return LicenseStore.HasValidFeature(featureId);
    }

    public void ShowLicenseManagement()
    {
        var dialog = new LicenseManagementDialog(this);

        // Only cancellation is requested here, so the loop may still be finishing its current
        // update while the dialog is open.
        StopRefreshTask();

        dialog.ShowDialog();

        // Passing true makes the restarted loop wait one full interval before its first update.
        StartRefreshTask(true);
    }

    #endregion

    #region Internal

    #region Properties

    internal LicenseStore LicenseStore { get; }
    internal ApplicationInfo ApplicationInfo { get; }
    internal UserConfiguration UserConfig { get; }
    internal bool IsUserLoggedIn => m_authToken.IsValid;

    #endregion

    internal async Task UpdateLicenses()
    {
        if (m_updateTask != null)
        {
            // The refresh task is already updating the licenses: wait for it to finish
            await m_updateTask;

            // The message is cleared when each refresh run starts, so only that run's error is
            // rethrown here.
            if (m_refreshTaskErrorMessage != null)
            {
                throw new RuntimeException(m_refreshTaskErrorMessage);
            }
        }
        else
        {
            // With no run in progress, the update runs on the caller's task, its exceptions
            // propagate directly, and no token refresh is done first.
            await DoUpdateLicenses();
        }
    }

    internal void SetAuthToken(string authToken)
    {
        m_authToken.Value = authToken;
    }

    #endregion

    #region Helpers

    private void StartRefreshTask(bool startDelayed)
    {
        // Without a valid token, nothing starts, so licenses change only through UpdateLicenses
        // until the next start attempt.
        if (m_authToken.IsValid && m_refreshInterval > 0)
        {
            // The call is fire-and-forget, so the constructor or the dialog's caller does not wait
            // for a previous loop to finish stopping.
            _ = Task.Run(async () =>
            {
                await DoStartRefreshTask(startDelayed);
            }
            );
        }
    }

    private async Task DoStartRefreshTask(bool startDelayed)
    {
        // The method waits for any loop that is still shutting down before it replaces the shared
        // token source and task fields.
        await WaitUntilRefreshTaskIsStoppedAsync();

        m_refreshTaskCancelTokenSource = new CancellationTokenSource();
        var cancelToken = m_refreshTaskCancelTokenSource.Token;

        m_refreshTask = Task.Run(async () =>
        {
            if (startDelayed)
            {
                await WaitRefreshIntervalAsync(cancelToken);
            }

            while (!cancelToken.IsCancellationRequested)
            {
                // Every failure is caught inside this run, so one failed update leaves the loop
                // running and is recorded only in m_refreshTaskErrorMessage.
                m_updateTask = Task.Run(async () =>
                {
                    try
                    {
                        m_refreshTaskErrorMessage = null;
                        await RefreshToken();
                        await DoUpdateLicenses();
                    }
                    catch (Exception ex)
                    {
                        m_refreshTaskErrorMessage = ex.Message;
                    }
                    finally
                    {
                        m_updateTask = null;
                    }
                }
                );
                await m_updateTask;
                // Cancelling during this wait ends the delay early, and the while condition then
                // exits the loop.
                await WaitRefreshIntervalAsync(cancelToken);
            }
        }
        );
    }

    private async Task WaitRefreshIntervalAsync(CancellationToken cancelToken)
    {
        // The continuation swallows the cancellation of Task.Delay, so a cancelled wait returns
        // normally instead of throwing out of the loop.
        await Task.Delay(TimeSpan.FromMinutes(m_refreshInterval), cancelToken)
            .ContinueWith(_ => { }, CancellationToken.None);
    }

    private void StopRefreshTask()
    {
        if (m_refreshTask != null)
        {
            // Request refresh license task cancellation, but do not block, because the task may be updating the licenses
            // and any attempt to wait for the task to stop would block the UI for a long time
            m_refreshTaskCancelTokenSource!.Cancel();

            // The old loop is awaited on a pool thread, then its token source is disposed and the
            // fields are cleared so the next start sees no running loop.
            m_waitRefreshTaskStopTask = Task.Run(async () =>
            {
                await m_refreshTask;

                m_refreshTaskCancelTokenSource?.Dispose();

                m_refreshTaskCancelTokenSource = null;
                m_refreshTask = null;
                m_waitRefreshTaskStopTask = null;
            }
            );
        }
    }

    private async Task WaitUntilRefreshTaskIsStoppedAsync()
    {
        // The field is read once into a local because the stopping task sets it to null itself
        // when it finishes.
        var task = m_waitRefreshTaskStopTask;

        if (task != null)
        {
            await task;
        }
    }

    private async Task RefreshToken()
    {
        // Send the authentication token to the server in order to keep it alive
        var response = await new ClmsClient(UserConfig.ServerUrl, m_authToken.Value).RefreshToken();
        if (response.ResponseType == EBasicResponseType.Failure)
        {
            throw new RuntimeException("Cannot connect to the license server: " + response.ErrorMessage + ".");
        }
        else if (response.ResponseType == EBasicResponseType.UnknownError)
        {
            throw new RuntimeException("License server returned an error when refreshing the authentication token: " + response.ErrorMessage);
        }
        // The server returns a renewed token, which replaces the stored one before
        // DoUpdateLicenses builds its client.
        m_authToken.Value = response.Token;
    }

    private async Task DoUpdateLicenses()
    {
        // A new client is created on every call, so it carries whatever token value is current at
        // that moment.
        var clmsClient = new ClmsClient(UserConfig.ServerUrl, m_authToken.Value);

        var response = await clmsClient.CheckLicenses(new CheckLicensesRequest {
            VendorName        = ApplicationInfo.VendorName,
            AppId             = ApplicationInfo.AppId,
            RequestedFeatures = GetRequestedFeatures(),
            NodeId            = LicenseStore.ComputerInfo.NodeId.EncodedValue
        });

        if (response.ResponseType == ECheckLicensesResponseType.ServerError)
        {
            throw new RuntimeException("Cannot connect to the license server: " + response.ErrorMessage + ".");
        }
        else if (response.ResponseType == ECheckLicensesResponseType.UnknownError)
        {
            throw new RuntimeException("License server returned an error when checking licenses: " + response.ErrorMessage);
        }
        else if (response.ResponseType == ECheckLicensesResponseType.NodeUnknown)
        {
            // When the computer is only registered, no license statuses are processed in this
            // call.
            await RegisterComputer(clmsClient);
        }
        else if (response.ResponseType == ECheckLicensesResponseType.Accepted)
        {
            if (response.FeaturesStatus == null)
            {
                throw new RuntimeException("License update received without features status");
            }

            // This is the only reply that changes stored licenses; any other response type not
            // handled above leaves the store untouched.
            ProcessLicenses(response.FeaturesStatus);
        }
    }

    private async Task RegisterComputer(ClmsClient clmsClient)
    {
        var computerInfo = LicenseStore.ComputerInfo;

        var response = await clmsClient.RegisterComputer(new RegisterComputerRequest {
            Name              = GetComputerName(),
            ProcessorId       = computerInfo.ProcessorId,
            MotherboardId     = computerInfo.MotherboardId,
            SystemDriveId     = computerInfo.SystemDriveId,
            NetIfIds          = computerInfo.NetIfIds,
            ComputerId        = computerInfo.NodeId.EncodedValue
        });

        if (response.ResponseType == EBasicResponseType.Failure)
        {
            throw new RuntimeException("Cannot connect to the license server: " + response.ErrorMessage + ".");
        }
        else if (response.ResponseType == EBasicResponseType.UnknownError)
        {
            throw new RuntimeException("License server returned an error when registering the computer: " + response.ErrorMessage);
        }
    }

    private void ProcessLicenses(IEnumerable<FeatureStatusResponse> featureStatusList)
    {
        foreach (var featureStatus in featureStatusList)
        {
            if (featureStatus.Status == EFeatureCheckStatus.Activated)
            {
                // An Activated status must carry license text, otherwise nothing can be stored and
                // the whole update fails.
                if (string.IsNullOrEmpty(featureStatus.LicenseText))
                {
                    throw new RuntimeException("License update received without license text");
                }
                try
                {
                    LicenseStore.AddFeatureLicense(featureStatus.LicenseText, featureStatus.FeatureId);
                    FeatureLicenseUpdated?.Invoke(featureStatus.FeatureId, true);
                }
                catch (Exception ex)
                {
                    // Errors from storing the license or from an event handler are wrapped here,
                    // and throwing also skips the remaining features in the list.
                    throw new InvalidOperationException("License update error: " + ex.Message);
                }
            }
            else if (featureStatus.Status == EFeatureCheckStatus.NotActivated)
            {
                // The event fires only when a license was actually removed, so a NotActivated
                // reply for a feature with no stored license raises nothing.
                if (LicenseStore.DeleteFeatureLicense(featureStatus.FeatureId))
                {
                    FeatureLicenseUpdated?.Invoke(featureStatus.FeatureId, false);
                }
            }
        }
    }

    private static string GetComputerName()
    {
        return Environment.MachineName;
    }

    private List<FeatureCheckRequest> GetRequestedFeatures()
    {
        var list = new List<FeatureCheckRequest>();

        // A feature with no stored license sends a null signature id; for example, A with
        // signature S and B unlicensed give the requests (A, S) and (B, null).
        foreach (var (featureId, featureLicense) in LicenseStore.Features)
            list.Add(new FeatureCheckRequest {
                FeatureId            = featureId,
                LicenseSignatureId   = featureLicense?.SignatureId
            });
        return list;
    }
    #endregion
}
