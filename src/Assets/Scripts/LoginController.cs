/*
 * Runs the login screen: it decides which sign-in buttons show, starts each sign-in route, and
 * sends server results either to the Lobby scene or to one of several popup panels. Each route
 * marks its source button busy, locks inputs, usually shows the connecting panel, and requests
 * client settings. The settings callback checks the client version and maintenance flag before the
 * route's own token or SSO call runs. Token results come back through CheckVerifyTokenResult or
 * CheckLoginResult, which read the shared responses on APIHelper.instance. QR account-token logins
 * carry a pending flag and an attempt counter, so callbacks from a cancelled or replaced attempt
 * are dropped.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoginController : MonoBehaviour
{
    public DebugController debugController;
    public AxieTransitionController axieTransitionController;

    public GameObject debugButton;
    public GameObject loginPanel;
    public GameObject popupMasterPanel;
    public GameObject connectingPanel;
    public GameObject noWalletPanel;
    public GameObject serverDownPanel;
    public GameObject needUpdatePanel;
    public GameObject errorPanel;
    public GameObject maintenancePanel;
    public TMP_InputField emailInput;
    public TMP_InputField keyInput;
    public Button loginButton;
    public Button logoutButton;
    public Button continueButton;
    public Button useMavisHubButton;
    public Button copyLoginLinkButton;
    public Button scanQrButton;
    public Button uploadQrButton;
    public DesktopQrLoginImporter qrImporter;
    public Button cancelLoginButton;
    public GameObject copyLoginLinkModal;
    public TMP_InputField copyLoginLinkInput;
    public GameObject copyLoginLinkCopiedState;
    public MobileQrLoginScanner scanQrScanner;
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI maintenanceMsgText;
    public KeyboardController emailKeyboard;
    public KeyboardController keyKeyboard;
    public SSOController ssoController;
    /// <summary>
    /// Seconds of unscaled real time the connecting panel must stay up before the cancel button
    /// appears.
    /// </summary>
    private const float CancelLoginButtonDelaySeconds = 5f;
    /// <summary>
    /// Busy-state handle for the button that started the current request. ClearAuthButtonRequest
    /// resets and drops it, so at most one button shows busy at a time.
    /// </summary>
    private InlineBusyTarget pendingAuthBusyTarget;
    /// <summary>
    /// Running reveal coroutine, kept so HideCancelLoginButton can stop it before it fires. It is
    /// null once it has finished or been stopped.
    /// </summary>
    private Coroutine cancelLoginButtonRevealCoroutine;
    /// <summary>
    /// Handoff code from a scanned QR, parked across the settings request because the callback
    /// takes no arguments. It is cleared as soon as it is read or the settings gate rejects the
    /// login, so it is used at most once.
    /// </summary>
    private string pendingQrHandoffCode;
    /// <summary>
    /// Scanned access token, parked and cleared the same way as the handoff code.
    /// </summary>
    private string pendingQrSkyMavisAccessToken;
    /// <summary>
    /// True while a QR account-token login is in flight. It blocks new QR logins and steers
    /// ContinueSession and CheckVerifyTokenResult into their QR branches.
    /// </summary>
    private bool pendingQrAccountTokenLogin;
    /// <summary>
    /// Raised only once the account lookup for a scanned access token has started.
    /// CheckVerifyTokenResult uses it to show the plain error panel instead of retrying SSO on a
    /// non-zero result.
    /// </summary>
    private bool pendingQrSkyMavisLogin;
    /// <summary>
    /// Trimmed token for the pending QR account login. ContinueSession nulls it as soon as it hands
    /// the token to the request.
    /// </summary>
    private string pendingQrAccountToken;
    /// <summary>
    /// Each QR account login takes the next number, and ClearPendingQrAccountTokenLogin also bumps
    /// it, so any callback holding an older number is stale. Example: attempt 4 starts and the user
    /// cancels, which moves the counter to 5. The settings reply for attempt 4 then fails
    /// IsQrAccountAttemptCurrent and does nothing.
    /// </summary>
    private int qrAccountAttempt;

    /// <summary>
    /// Closes every popup in turn: QR importer, copy-link modal, QR scanner, and the status panels.
    /// Closing the status panels also stops the cancel-button reveal. The master and debug panels
    /// are hidden last. Most close handlers and DisplayLoginPanel rely on this.
    /// </summary>
    public void HideAllErrorPanel()
    {
        if (qrImporter != null)
        {
            qrImporter.CloseSilently();
        }
        CloseCopyLoginLinkModal();
        CloseScanQrModalSilently();
        HideErrorPanelsImmediate();
        LobbyUiTransitionUtility.Hide(popupMasterPanel);
        debugController.HideDebugPanel();
    }

    /// <summary>
    /// Returns to the plain login view. It ends by refreshing the extra login buttons, because
    /// their visibility depends on the login button being active.
    /// </summary>
    public void DisplayLoginPanel()
    {
        HideAllErrorPanel();
        CloseCopyLoginLinkModal();
        CloseScanQrModalSilently();
        LobbyUiTransitionUtility.Show(loginPanel);
        RefreshCopyLoginLinkButton();
    }

    /// <summary>
    /// Popups are closed together with the login panel, so none stays visible over the scene change
    /// to the Lobby.
    /// </summary>
    public void CloseLoginPanel()
    {
        CloseCopyLoginLinkModal();
        CloseScanQrModalSilently();
        LobbyUiTransitionUtility.Hide(loginPanel);
        HideAllErrorPanel();
    }

    /// <summary>
    /// Restarts the cancel-button timer with each display, so the button appears only if the
    /// request is still pending 5 seconds after the latest one.
    /// </summary>
    public void DisplayConnectingPanel()
    {
        ShowErrorPanel(connectingPanel);
        StartCancelLoginButtonRevealDelay();
    }

    public void CloseConnectingPanel()
    {
        HideAllErrorPanel();
    }

    /// <summary>
    /// Invalidates any pending QR account login by bumping its attempt number, and cancels any
    /// running SSO flow. It then restores the inputs and the login panel.
    /// </summary>
    public void CancelLogin()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        ClearPendingQrAccountTokenLogin();
        ssoController?.CancelLogin();
        EnableLoginInputs();
        DisplayLoginPanel();
    }

    /// <summary>
    /// The message is written before the panel is shown, so the panel never appears with the
    /// previous text.
    /// </summary>
    public void DisplayMaintenancePanel(String maintenanceMsg)
    {
        maintenanceMsgText.text = maintenanceMsg;
        ShowErrorPanel(maintenancePanel);
    }

    public void DisplayDebugButton()
    {
        debugButton?.SetActive(true);
    }

    public void HideDebugButton()
    {
        debugButton?.SetActive(false);
    }

    /// <summary>
    /// The message is reset on every call because DisplayQrLoginError writes a QR-specific message
    /// into the same label right after calling this.
    /// </summary>
    public void DisplayErrorPanel()
    {
        // The label is found by its child name. If the panel or the child is missing, the panel
        // still shows with whatever text it already holds.
        var errorMessageText = errorPanel != null ? errorPanel.transform.Find("Error_Message")?.GetComponent<TextMeshProUGUI>() : null;
        if (errorMessageText != null)
        {
            errorMessageText.text = "Something went wrong.";
        }

        Debug.Log("DisplayErrorPanel");
        ShowErrorPanel(errorPanel);
    }

    public void CloseErrorPanel()
    {
        HideAllErrorPanel();
        MasterAudio.PlaySoundAndForget("ButtonClick");
    }

    public void DisplayNoWalletPanel()
    {
        ShowErrorPanel(noWalletPanel);
    }

    public void CloseNoWalletPanel()
    {
        HideAllErrorPanel();
        MasterAudio.PlaySoundAndForget("ButtonClick");
    }

    public void DisplayServerDownPanel()
    {
        Debug.Log("DisplayServerDownPanel");
        ShowErrorPanel(serverDownPanel);
    }

    public void CloseServerDownPanel()
    {
        HideAllErrorPanel();
        MasterAudio.PlaySoundAndForget("ButtonClick");
    }

    public void DisplayNeedUpdatePanel()
    {
        ShowErrorPanel(needUpdatePanel);
    }

    public void CloseNeedUpdatePanel()
    {
        HideAllErrorPanel();
        MasterAudio.PlaySoundAndForget("ButtonClick");
    }

    public void ClearLoginFields()
    {
        emailInput.text = "";
        keyInput.text = "";
    }

    /// <summary>
    /// Follows the same start sequence as Continue and SignInSSO: busy button, locked inputs,
    /// connecting panel, then the settings gate. Only after the gate passes is the -token
    /// command-line argument used.
    /// </summary>
    public void UseMavisHub()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        CloseCopyLoginLinkModal();
        CloseScanQrModalSilently();
        BeginAuthButtonRequest(useMavisHubButton);
        DisableLoginInputs();
        DisplayConnectingPanel();
        APIHelper.ListSettings(delegate { CheckListSettingsAndUseMavisHubSession(); });
    }

    /// <summary>
    /// Resumes a stored session. The settings callback ends in ContinueSession, which looks up the
    /// stored access token or falls back to SSO sign-in.
    /// </summary>
    public void Continue()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        CloseCopyLoginLinkModal();
        CloseScanQrModalSilently();
        BeginAuthButtonRequest(continueButton);
        DisableLoginInputs();
        DisplayConnectingPanel();
        APIHelper.ListSettings(delegate { CheckListSettingsAndContinue(); });
    }

    /// <summary>
    /// An empty token shows the generic error at once, without any network call.
    /// </summary>
    public void CompleteQrAccountToken(string accessToken)
    {
        if (string.IsNullOrEmpty(accessToken))
        {
            DisplayErrorPanel();
            EnableLoginInputs();
            return;
        }

        BeginQrAccountTokenLogin(accessToken, scanQrButton);
    }

    /// <summary>
    /// Does nothing when the platform lacks importer support, no importer is assigned, or a QR
    /// account login is already running. Otherwise it cancels any SSO flow, and inputs stay locked
    /// until CloseUploadQr or the login the upload starts re-enables them.
    /// </summary>
    public void ShowUploadQr()
    {
        if (!DesktopQrLoginImporter.IsSupported || qrImporter == null || pendingQrAccountTokenLogin)
        {
            return;
        }

        ssoController?.CancelLogin();
        HideAllErrorPanel();
        DisableLoginInputs();
        LobbyUiTransitionUtility.Show(popupMasterPanel);
        qrImporter.Open();
    }

    public void CloseUploadQr()
    {
        if (qrImporter != null)
        {
            qrImporter.CloseSilently();
        }
        EnableLoginInputs();
        // The master panel is shared, so it is hidden only when no other popup or QR view still
        // needs it.
        if (!HasActivePopupPanels())
        {
            LobbyUiTransitionUtility.Hide(popupMasterPanel);
        }
    }

    /// <summary>
    /// Ignored while a QR account login is in flight, so a second upload cannot start a parallel
    /// attempt. Blank or whitespace-only tokens are dropped silently.
    /// </summary>
    public void CompleteUploadedQrAccountToken(string accessToken)
    {
        if (pendingQrAccountTokenLogin || string.IsNullOrWhiteSpace(accessToken))
        {
            return;
        }

        if (qrImporter != null)
        {
            qrImporter.CloseSilently();
        }
        BeginQrAccountTokenLogin(accessToken, uploadQrButton);
    }

    /// <summary>
    /// Shared start for scanned and uploaded account-token QRs. It cancels any SSO flow, claims the
    /// pending flag, and stores the trimmed token. It also captures a fresh attempt number that the
    /// settings callback must still match.
    /// </summary>
    private void BeginQrAccountTokenLogin(string accessToken, Button source)
    {
        if (pendingQrAccountTokenLogin)
        {
            return;
        }

        ssoController?.CancelLogin();
        pendingQrAccountTokenLogin = true;
        pendingQrAccountToken = accessToken.Trim();
        // Pre-increment makes the captured number equal the counter's new value, so any later
        // clear or new attempt makes it stale.
        int attempt = ++qrAccountAttempt;
        BeginAuthButtonRequest(source);
        DisableLoginInputs();
        DisplayConnectingPanel();
        APIHelper.ListSettings(delegate
        {
            // this != null uses Unity's destroyed-object check, so the callback is skipped if the
            // controller was destroyed while the request was pending.
            if (this != null && IsQrAccountAttemptCurrent(attempt))
            {
                CheckListSettingsAndContinue();
            }
        });
    }

    /// <summary>
    /// An attempt counts as current only if the component is alive and enabled, the pending flag is
    /// set, and no later attempt or clear has moved the counter.
    /// </summary>
    private bool IsQrAccountAttemptCurrent(int attempt)
    {
        return this != null && isActiveAndEnabled && pendingQrAccountTokenLogin && qrAccountAttempt == attempt;
    }

    /// <summary>
    /// Disabling the controller invalidates any pending QR account attempt, so callbacks that
    /// arrive later are ignored. It also closes the importer view.
    /// </summary>
    private void OnDisable()
    {
        ClearPendingQrAccountTokenLogin();
        if (qrImporter != null)
        {
            qrImporter.CloseSilently();
        }
    }

    /// <summary>
    /// An empty code fails at once. Otherwise the code is trimmed and parked in a field until the
    /// settings callback reads it.
    /// </summary>
    public void CompleteQrHandoffCode(string handoffCode)
    {
        if (string.IsNullOrEmpty(handoffCode))
        {
            DisplayErrorPanel();
            EnableLoginInputs();
            return;
        }

        pendingQrHandoffCode = handoffCode.Trim();
        BeginAuthButtonRequest(scanQrButton);
        DisableLoginInputs();
        DisplayConnectingPanel();
        APIHelper.ListSettings(delegate { CheckListSettingsAndConsumeQrHandoff(); });
    }

    /// <summary>
    /// Same pattern as the handoff code: reject an empty token at once, otherwise park the trimmed
    /// token and go through the settings gate.
    /// </summary>
    public void CompleteQrSkyMavisAccessToken(string accessToken)
    {
        if (string.IsNullOrEmpty(accessToken))
        {
            DisplayErrorPanel();
            EnableLoginInputs();
            return;
        }

        pendingQrSkyMavisAccessToken = accessToken.Trim();
        BeginAuthButtonRequest(scanQrButton);
        DisableLoginInputs();
        DisplayConnectingPanel();
        APIHelper.ListSettings(delegate { CheckListSettingsAndCompleteQrSkyMavisAccessToken(); });
    }

    /// <summary>
    /// After the settings gate passes, control moves to InitiateLogin, which starts ssoController's
    /// sign-in and reports through CheckLoginResult.
    /// </summary>
    public void SignInSSO()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        CloseCopyLoginLinkModal();
        CloseScanQrModalSilently();
        BeginAuthButtonRequest(loginButton);
        DisableLoginInputs();
        DisplayConnectingPanel();
        APIHelper.ListSettings(delegate { CheckListSettingsAndLogin(); });
    }

    /// <summary>
    /// Does not show the connecting panel. Its settings callback prepares the link and opens the
    /// copy modal instead.
    /// </summary>
    public void ShowCopyLoginLink()
    {
        if (!SupportsCopyLoginLinkUi())
        {
            CloseCopyLoginLinkModal();
            return;
        }
        MasterAudio.PlaySoundAndForget("ButtonClick");
        CloseScanQrModalSilently();
        BeginAuthButtonRequest(copyLoginLinkButton);
        DisableLoginInputs();
        APIHelper.ListSettings(delegate { CheckListSettingsAndPrepareCopyLoginLink(); });
    }

    /// <summary>
    /// While SupportsScanQrUi returns false, this only closes the scan modal and re-enables inputs.
    /// A missing scanner shows the error panel without locking inputs.
    /// </summary>
    public void ShowScanQr()
    {
        if (!SupportsScanQrUi())
        {
            CloseScanQrModal();
            return;
        }
        if (scanQrScanner == null)
        {
            DisplayErrorPanel();
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        CloseCopyLoginLinkModal();
        BeginAuthButtonRequest(scanQrButton);
        DisableLoginInputs();
        LobbyUiTransitionUtility.Show(popupMasterPanel);
        scanQrScanner.StartScan();
    }

    /// <summary>
    /// Removes the stored token and the logged-in flag. RefreshButtons then swaps Continue and
    /// Logout back to the Login button.
    /// </summary>
    public void Logout()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AxieSessionHelper.RemoveAccessToken();
        AxieSessionHelper.SetLoggedIn(false);
        RefreshButtons();
    }

    /// <summary>
    /// This is the settings gate every route repeats. A missing response or a result code other
    /// than "0" shows server-down. A client version below the minimum shows need-update. A
    /// maintenance flag of 1 shows the maintenance message. Only otherwise does the route go on,
    /// here to InitiateLogin.
    /// </summary>
    public void CheckListSettingsAndLogin()
    {
        if (APIHelper.instance.listSettingsResponse != null &&
            APIHelper.instance.listSettingsResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);

            int minClientVersion = AxieSessionHelper.GetClientMinVersion();
            int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
            // Application.version must be a plain integer string, or Int32.Parse throws
            // FormatException and the callback stops here. Example: version 120 against a minimum
            // of 118 passes on to the maintenance check.
            int currentVersion = Int32.Parse(Application.version);

            // A PlayerPrefs value of 1 under BYPASS_MAINTENANCE zeroes the flag, so this device
            // skips the maintenance panel even while the flag is set.
            if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1)
            {
                maintenanceFlag = 0;
            }

            if (currentVersion >= minClientVersion)
            {
                if (maintenanceFlag == 1)
                {
                    String maintenanceMsg = AxieSessionHelper.GetMaintenanceMessage();
                    DisplayMaintenancePanel(maintenanceMsg);
                }
                else
                {
                    // EnableLoginInputs also releases the busy state on the login button once
                    // InitiateLogin returns.
                    InitiateLogin();
                    EnableLoginInputs();
                }
            }
            else
            {
                DisplayNeedUpdatePanel();
                EnableLoginInputs();
            }
        }
        else
        {
            DisplayServerDownPanel();
            EnableLoginInputs();
        }
    }

    /// <summary>
    /// Continue's gate also serves QR account-token logins. Every rejecting branch clears the
    /// pending QR login, so that attempt's number goes stale.
    /// </summary>
    public void CheckListSettingsAndContinue()
    {
        if (APIHelper.instance.listSettingsResponse != null &&
            APIHelper.instance.listSettingsResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);

            int minClientVersion = AxieSessionHelper.GetClientMinVersion();
            int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
            int currentVersion = Int32.Parse(Application.version);

            if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1)
            {
                maintenanceFlag = 0;
            }

            if (currentVersion >= minClientVersion)
            {
                if (maintenanceFlag == 1)
                {
                    String maintenanceMsg = AxieSessionHelper.GetMaintenanceMessage();
                    ClearPendingQrAccountTokenLogin();
                    DisplayMaintenancePanel(maintenanceMsg);
                    EnableLoginInputs();
                }
                else
                {
                    ContinueSession();
                    // While a QR account lookup is in flight, inputs stay locked.
                    // CheckVerifyTokenResult re-enables them when the result arrives.
                    if (!pendingQrAccountTokenLogin)
                    {
                        EnableLoginInputs();
                    }
                }
            }
            else
            {
                ClearPendingQrAccountTokenLogin();
                DisplayNeedUpdatePanel();
                EnableLoginInputs();
            }
        }
        else
        {
            ClearPendingQrAccountTokenLogin();
            DisplayServerDownPanel();
            EnableLoginInputs();
        }
    }

    // Same settings gate as Continue so a QR scan can't bypass a maintenance flip.
    public void CheckListSettingsAndConsumeQrHandoff()
    {
        if (APIHelper.instance.listSettingsResponse != null &&
            APIHelper.instance.listSettingsResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);

            int minClientVersion = AxieSessionHelper.GetClientMinVersion();
            int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
            int currentVersion = Int32.Parse(Application.version);

            if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1)
            {
                maintenanceFlag = 0;
            }

            if (currentVersion >= minClientVersion)
            {
                if (maintenanceFlag == 1)
                {
                    String maintenanceMsg = AxieSessionHelper.GetMaintenanceMessage();
                    pendingQrHandoffCode = null;
                    DisplayMaintenancePanel(maintenanceMsg);
                }
                else
                {
                    // The code is read and cleared before use, so a repeated callback finds null
                    // and shows the error instead of consuming the code twice.
                    string code = pendingQrHandoffCode;
                    pendingQrHandoffCode = null;
                    if (string.IsNullOrEmpty(code))
                    {
                        DisplayErrorPanel();
                        EnableLoginInputs();
                        return;
                    }
                    // Its result is read back by CheckVerifyTokenResult from
                    // APIHelper.instance.getAccountTokenResponse.
                    APIHelper.ConsumeWebHandoff(code, delegate { CheckVerifyTokenResult(); });
                }
            }
            else
            {
                pendingQrHandoffCode = null;
                DisplayNeedUpdatePanel();
                EnableLoginInputs();
            }
        }
        else
        {
            pendingQrHandoffCode = null;
            DisplayServerDownPanel();
            EnableLoginInputs();
        }
    }

    /// <summary>
    /// Gate for a scanned access token. As with the handoff code, the token is taken out of its
    /// field before use. pendingQrSkyMavisLogin is raised only when the lookup actually starts, and
    /// every failing branch lowers it.
    /// </summary>
    public void CheckListSettingsAndCompleteQrSkyMavisAccessToken()
    {
        if (APIHelper.instance.listSettingsResponse != null &&
            APIHelper.instance.listSettingsResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);

            int minClientVersion = AxieSessionHelper.GetClientMinVersion();
            int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
            int currentVersion = Int32.Parse(Application.version);

            if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1)
            {
                maintenanceFlag = 0;
            }

            if (currentVersion >= minClientVersion)
            {
                if (maintenanceFlag == 1)
                {
                    String maintenanceMsg = AxieSessionHelper.GetMaintenanceMessage();
                    pendingQrSkyMavisAccessToken = null;
                    pendingQrSkyMavisLogin = false;
                    DisplayMaintenancePanel(maintenanceMsg);
                }
                else
                {
                    string accessToken = pendingQrSkyMavisAccessToken;
                    pendingQrSkyMavisAccessToken = null;
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        pendingQrSkyMavisLogin = false;
                        DisplayErrorPanel();
                        EnableLoginInputs();
                        return;
                    }
                    // Raising the flag makes a failed lookup end on the error panel in
                    // CheckVerifyTokenResult instead of the result-code "2" SSO retry.
                    pendingQrSkyMavisLogin = true;
                    APIHelper.GetSkyMavisAccount(accessToken, delegate { CheckVerifyTokenResult(); });
                }
            }
            else
            {
                pendingQrSkyMavisAccessToken = null;
                pendingQrSkyMavisLogin = false;
                DisplayNeedUpdatePanel();
                EnableLoginInputs();
            }
        }
        else
        {
            pendingQrSkyMavisAccessToken = null;
            pendingQrSkyMavisLogin = false;
            DisplayServerDownPanel();
            EnableLoginInputs();
        }
    }

    /// <summary>
    /// Gate for the command-line token route. It makes the same checks, and here every branch,
    /// including maintenance, re-enables inputs.
    /// </summary>
    public void CheckListSettingsAndUseMavisHubSession()
    {
        if (APIHelper.instance.listSettingsResponse != null &&
            APIHelper.instance.listSettingsResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);

            int minClientVersion = AxieSessionHelper.GetClientMinVersion();
            int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
            int currentVersion = Int32.Parse(Application.version);

            if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1)
            {
                maintenanceFlag = 0;
            }

            if (currentVersion >= minClientVersion)
            {
                if (maintenanceFlag == 1)
                {
                    String maintenanceMsg = AxieSessionHelper.GetMaintenanceMessage();
                    DisplayMaintenancePanel(maintenanceMsg);
                    EnableLoginInputs();
                }
                else
                {
                    UseMavisHubSession();
                    EnableLoginInputs();
                }
            }
            else
            {
                DisplayNeedUpdatePanel();
                EnableLoginInputs();
            }
        }
        else
        {
            DisplayServerDownPanel();
            EnableLoginInputs();
        }
    }

    /// <summary>
    /// Both this and InitiateRoninWalletLogin report through CheckLoginResult, which reads the
    /// shared account-token response.
    /// </summary>
    public void InitiateLogin()
    {
        ssoController.SignInSSO(delegate { CheckLoginResult(); });
    }

    public void InitiateRoninWalletLogin()
    {
        ssoController.SignInRoninWallet(delegate { CheckLoginResult(); });
    }

    /// <summary>
    /// An empty URL from the SSO controller shows the error panel and leaves the modal closed.
    /// Otherwise the URL goes into the input field, where it can be selected by hand, and is also
    /// copied to the system clipboard straight away.
    /// </summary>
    public void PrepareCopyLoginLink()
    {
        string loginUrl = ssoController.PrepareDesktopCopyLoginUrl();
        if (string.IsNullOrEmpty(loginUrl))
        {
            DisplayErrorPanel();
            return;
        }

        if (copyLoginLinkInput != null)
        {
            copyLoginLinkInput.text = loginUrl;
        }
        DisplayCopyLoginLinkModal();
        CopyPreparedLoginLinkToClipboard();
    }

    /// <summary>
    /// Picks the account lookup in this order: a pending QR account token, then a stored access
    /// token. With neither, it falls back to SSO sign-in.
    /// </summary>
    public void ContinueSession()
    {
        if (pendingQrAccountTokenLogin)
        {
            // The attempt number is captured now. The predicate passed to
            // GetAccountByTokenIfCurrent lets the request check later whether this attempt is
            // still current.
            int attempt = qrAccountAttempt;
            string qrAccessToken = pendingQrAccountToken;
            // The token field is cleared once the token is handed to the request, and the pending
            // flag stays set until CheckVerifyTokenResult handles the result.
            pendingQrAccountToken = null;
            APIHelper.GetAccountByTokenIfCurrent(
                qrAccessToken,
                delegate { CheckVerifyTokenResult(); },
                delegate { return IsQrAccountAttemptCurrent(attempt); });
            return;
        }

        string accessToken = AxieSessionHelper.GetAccessToken();
        if (accessToken != null && accessToken.Length > 0)
        {
            APIHelper.GetAccountByToken(accessToken, delegate { CheckVerifyTokenResult(); });
        }
        else
        {
            ssoController.SignInSSO(delegate { CheckLoginResult(); });
        }
    }

    /// <summary>
    /// Reads the account token from the -token command-line argument. An absent or empty argument
    /// falls back to SSO sign-in.
    /// </summary>
    public void UseMavisHubSession()
    {

        string mavisHubAccessToken = CommandLineUtil.GetArg("-token");
        if (mavisHubAccessToken != null && mavisHubAccessToken.Length > 0)
        {
            APIHelper.GetAccountByAccessToken(
                mavisHubAccessToken,
                delegate { CheckVerifyTokenResult(); }
            );
        }
        else
        {
            ssoController.SignInSSO(delegate { CheckLoginResult(); });
        }
    }

    /// <summary>
    /// Handles the results of every token lookup path: stored session, handoff code, QR tokens and
    /// command-line token. A result code of "0" clears the QR login state and loads the Lobby
    /// scene. On any other code, the pending QR flags decide the error shown before the result code
    /// does.
    /// </summary>
    public void CheckVerifyTokenResult()
    {
        CloseCopyLoginLinkModal();

        if (APIHelper.instance.sendIdentifyEventResponse != null)
        {
            // Logs the identify-event result code to the debug panel whenever that response
            // exists, whatever the outcome.
            debugController.AddLog("SendIdentify.Code: " + APIHelper.instance.sendIdentifyEventResponse.code);
        }

        GetAccountTokenResponse accountTokenResponse = APIHelper.instance.getAccountTokenResponse;
        if (accountTokenResponse != null)
        {
            if (accountTokenResponse.resultCode.Equals("0"))
            {
                ClearPendingQrAccountTokenLogin();
                pendingQrSkyMavisAccessToken = null;
                pendingQrSkyMavisLogin = false;
                CloseConnectingPanel();
                CloseLoginPanel();
                axieTransitionController.LoadScene("Lobby");
            }
            else if (pendingQrAccountTokenLogin)
            {
                ClearPendingQrAccountTokenLogin();
                DisplayQrLoginError(accountTokenResponse);
                EnableLoginInputs();
            }
            else if (pendingQrSkyMavisLogin)
            {
                pendingQrSkyMavisAccessToken = null;
                pendingQrSkyMavisLogin = false;
                DisplayErrorPanel();
                EnableLoginInputs();
            }
            else if (accountTokenResponse.resultCode.Equals("2"))
            {
                ssoController.SignInSSO(delegate { CheckLoginResult(); });
            }
            else
            {
                pendingQrSkyMavisAccessToken = null;
                pendingQrSkyMavisLogin = false;
                DisplayErrorPanel();
                EnableLoginInputs();
            }
        }
        else
        {
            // With no response at all, any QR state is dropped and the generic error is shown.
            if (pendingQrAccountTokenLogin)
            {
                ClearPendingQrAccountTokenLogin();
            }
            pendingQrSkyMavisAccessToken = null;
            pendingQrSkyMavisLogin = false;
            DisplayErrorPanel();
            EnableLoginInputs();
        }
    }

    /// <summary>
    /// Handles SSO and wallet sign-in results. "0" loads the Lobby scene. "2" and a missing
    /// response show the generic error. "3" shows the no-wallet panel. Any other code shows the
    /// server-down panel. Every failing branch re-enables inputs.
    /// </summary>
    public void CheckLoginResult()
    {
        CloseCopyLoginLinkModal();
        if (APIHelper.instance.getAccountTokenResponse != null)
        {
            GetAccountTokenResponse accountTokenResponse = APIHelper.instance.getAccountTokenResponse;
            
            if (accountTokenResponse.resultCode.Equals("0"))
            {

                CloseConnectingPanel();
                CloseLoginPanel();
                axieTransitionController.LoadScene("Lobby");
            }
            else
            {
                if (accountTokenResponse.resultCode.Equals("2"))
                {
                    DisplayErrorPanel();
                    EnableLoginInputs();
                }
                else if (accountTokenResponse.resultCode.Equals("3"))
                {
                    DisplayNoWalletPanel();
                    EnableLoginInputs();
                }
                else
                {
                    DisplayServerDownPanel();
                    EnableLoginInputs();
                }
            }
        }
        else
        {
            DisplayErrorPanel();
            EnableLoginInputs();
        }
    }

    /// <summary>
    /// Locks the login button and the QR and copy-link buttons. loginButton must be assigned, while
    /// the others may be null. The Continue and useMavisHubButton buttons are not locked here.
    /// </summary>
    public void DisableLoginInputs()
    {
        loginButton.interactable = false;
        if (copyLoginLinkButton != null)
        {
            copyLoginLinkButton.interactable = false;
        }
        if (uploadQrButton != null)
        {
            uploadQrButton.interactable = false;
        }
        if (scanQrButton != null)
        {
            scanQrButton.interactable = false;
        }
    }

    /// <summary>
    /// Also releases the busy state of the button that started the request, then re-applies the
    /// visibility rules for the extra buttons.
    /// </summary>
    public void EnableLoginInputs()
    {
        ClearAuthButtonRequest();
        loginButton.interactable = true;
        if (copyLoginLinkButton != null)
        {
            copyLoginLinkButton.interactable = true;
        }
        if (uploadQrButton != null)
        {
            uploadQrButton.interactable = true;
        }
        if (scanQrButton != null)
        {
            scanQrButton.interactable = true;
        }
        RefreshCopyLoginLinkButton();
    }

    /// <summary>
    /// Picks one set of main buttons. A non-blank -token argument shows only useMavisHubButton.
    /// Otherwise a stored access token shows Continue and Logout, and without one only Login shows.
    /// The copy-link and scan buttons follow, since they show only alongside Login.
    /// </summary>
    public void RefreshButtons()
    {
        if (StringUtil.IsNotBlank(CommandLineUtil.GetArg("-token")))
        {
            useMavisHubButton.gameObject.SetActive(true);
            continueButton.gameObject.SetActive(false);
            logoutButton.gameObject.SetActive(false);
            loginButton.gameObject.SetActive(false);
        }
        else if (StringUtil.IsNotBlank(AxieSessionHelper.GetAccessToken()))
        {
            useMavisHubButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(true);
            logoutButton.gameObject.SetActive(true);
            loginButton.gameObject.SetActive(false);
        }
        else
        {
            useMavisHubButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(false);
            logoutButton.gameObject.SetActive(false);
            loginButton.gameObject.SetActive(true);
        }
        RefreshCopyLoginLinkButton();
    }

    // Start is called before the first frame update
    void Start()
    {
        Time.timeScale = 1;
        RefreshButtons();
        Application.targetFrameRate = 60;

        versionText.text = "VERSION " + Application.version;

        // With a -token argument the login starts without a button press. No busy button is set
        // because none was clicked.
        if (StringUtil.IsNotBlank(CommandLineUtil.GetArg("-token")))
        {
            DisableLoginInputs();
            DisplayConnectingPanel();
            APIHelper.ListSettings(
                delegate { CheckListSettingsAndUseMavisHubSession(); }
            );
        }
        else
        {
            UnityEngine.Debug.Log("Others Identified");
            DisplayLoginPanel();
        }
    }

    /// <summary>
    /// Gate for the copy-link route. On success, PrepareCopyLoginLink fills and opens the modal,
    /// and inputs are then re-enabled.
    /// </summary>
    public void CheckListSettingsAndPrepareCopyLoginLink()
    {
        if (APIHelper.instance.listSettingsResponse != null &&
            APIHelper.instance.listSettingsResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);

            int minClientVersion = AxieSessionHelper.GetClientMinVersion();
            int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
            int currentVersion = Int32.Parse(Application.version);

            if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1)
            {
                maintenanceFlag = 0;
            }

            if (currentVersion >= minClientVersion)
            {
                if (maintenanceFlag == 1)
                {
                    String maintenanceMsg = AxieSessionHelper.GetMaintenanceMessage();
                    DisplayMaintenancePanel(maintenanceMsg);
                }
                else
                {
                    PrepareCopyLoginLink();
                    EnableLoginInputs();
                }
            }
            else
            {
                DisplayNeedUpdatePanel();
                EnableLoginInputs();
            }
        }
        else
        {
            DisplayServerDownPanel();
            EnableLoginInputs();
        }
    }

    void Awake()
    {
        // Hide the cancel login button on login screen awake, especially after logout
        HideCancelLoginButton();
        // Transitions on the login and master panels are set up here, and Unity runs Awake before
        // Start's first Show or Hide call uses them.
        EnsureMainMenuUiTransitions();
    }

    /// <summary>
    /// Any previous busy target is reset first. A null button, or a null result from Prepare,
    /// leaves no busy target.
    /// </summary>
    private void BeginAuthButtonRequest(Button sourceButton)
    {
        ClearAuthButtonRequest();
        if (sourceButton == null)
        {
            return;
        }

        pendingAuthBusyTarget = LobbyBusyButtonUtility.Prepare(sourceButton.gameObject);
        if (pendingAuthBusyTarget != null)
        {
            pendingAuthBusyTarget.SetBusy(true);
        }
    }

    private void ClearAuthButtonRequest()
    {
        if (pendingAuthBusyTarget != null)
        {
            pendingAuthBusyTarget.ResetState();
            pendingAuthBusyTarget = null;
        }
    }

    /// <summary>
    /// All status panels are hidden first, so only one shows at a time. The chosen panel appears
    /// instantly, while the master panel uses its transition.
    /// </summary>
    private void ShowErrorPanel(GameObject panelToShow)
    {
        HideErrorPanelsImmediate();
        debugController.HideDebugPanel();

        if (panelToShow != null)
        {
            LobbyUiTransitionUtility.ShowImmediate(panelToShow);
        }
        LobbyUiTransitionUtility.Show(popupMasterPanel);
    }

    /// <summary>
    /// Also stops the cancel-button timer, so switching or closing panels never lets an earlier
    /// reveal fire later.
    /// </summary>
    private void HideErrorPanelsImmediate()
    {
        HideCancelLoginButton();

        if (connectingPanel != null)
        {
            LobbyUiTransitionUtility.HideImmediate(connectingPanel);
        }
        if (noWalletPanel != null)
        {
            LobbyUiTransitionUtility.HideImmediate(noWalletPanel);
        }
        if (errorPanel != null)
        {
            LobbyUiTransitionUtility.HideImmediate(errorPanel);
        }
        if (serverDownPanel != null)
        {
            LobbyUiTransitionUtility.HideImmediate(serverDownPanel);
        }
        if (needUpdatePanel != null)
        {
            LobbyUiTransitionUtility.HideImmediate(needUpdatePanel);
        }
        if (maintenancePanel != null)
        {
            LobbyUiTransitionUtility.HideImmediate(maintenancePanel);
        }
    }

    /// <summary>
    /// Any earlier timer is stopped before a new one starts, so at most one reveal coroutine runs.
    /// </summary>
    private void StartCancelLoginButtonRevealDelay()
    {
        HideCancelLoginButton();
        cancelLoginButtonRevealCoroutine = StartCoroutine(RevealCancelLoginButtonAfterDelay());
    }

    private IEnumerator RevealCancelLoginButtonAfterDelay()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay lasts 5 real seconds even if
        // time is scaled.
        yield return new WaitForSecondsRealtime(CancelLoginButtonDelaySeconds);
        cancelLoginButtonRevealCoroutine = null;
        // The button appears only if the connecting panel is still active. If the request has
        // finished, the panel is already hidden and nothing shows.
        if (IsPopupPanelActive(connectingPanel) && cancelLoginButton != null)
        {
            cancelLoginButton.gameObject.SetActive(true);
        }
    }

    private void HideCancelLoginButton()
    {
        if (cancelLoginButtonRevealCoroutine != null)
        {
            StopCoroutine(cancelLoginButtonRevealCoroutine);
            cancelLoginButtonRevealCoroutine = null;
        }

        if (cancelLoginButton != null)
        {
            cancelLoginButton.gameObject.SetActive(false);
        }
    }

    private void EnsureMainMenuUiTransitions()
    {
        LobbyUiTransitionUtility.EnsureTransition(loginPanel);
        LobbyUiTransitionUtility.EnsureTransition(popupMasterPanel);
    }

    /// <summary>
    /// The upload QR button is always hidden here. The copy-link and scan buttons show only when
    /// their gates allow and the login button itself is active, so they disappear whenever Continue
    /// or useMavisHubButton is the main button.
    /// </summary>
    private void RefreshCopyLoginLinkButton()
    {
        if (uploadQrButton != null)
        {
            uploadQrButton.gameObject.SetActive(false);
        }
        // activeSelf checks only the object's own flag, so a login button whose parent panel is
        // hidden still counts as visible.
        bool loginButtonIsVisible = loginButton != null && loginButton.gameObject.activeSelf;
        bool supportsCopyLoginLink = SupportsCopyLoginLinkUi() && loginButtonIsVisible;
        bool supportsScanQr = SupportsScanQrUi() && loginButtonIsVisible;
        if (copyLoginLinkButton != null)
        {
            copyLoginLinkButton.gameObject.SetActive(supportsCopyLoginLink);
        }
        if (scanQrButton != null)
        {
            scanQrButton.gameObject.SetActive(supportsScanQr);
        }
        if (!supportsCopyLoginLink)
        {
            CloseCopyLoginLinkModal();
        }
        if (!supportsScanQr)
        {
            CloseScanQrModalSilently();
        }
        if (!HasActivePopupPanels())
        {
            LobbyUiTransitionUtility.Hide(popupMasterPanel);
        }
    }

    private bool SupportsScanQrUi()
    {
        // Temporarily removed from the login UI. Keep the scanner/camera pipeline
        // intact so this can be restored by flipping this gate.
        return false;
    }

    private bool SupportsCopyLoginLinkUi()
    {
        return true;
    }

    /// <summary>
    /// Clears the copied indicator each time the modal opens, so it never shows from an earlier
    /// copy.
    /// </summary>
    public void DisplayCopyLoginLinkModal()
    {
        HideCopyLoginLinkCopiedState();
        if (copyLoginLinkModal != null)
        {
            copyLoginLinkModal.SetActive(true);
        }
        LobbyUiTransitionUtility.Show(popupMasterPanel);
    }

    public void CloseCopyLoginLinkModal()
    {
        HideCopyLoginLinkCopiedState();
        if (copyLoginLinkModal != null)
        {
            copyLoginLinkModal.SetActive(false);
        }
        if (!HasActivePopupPanels())
        {
            LobbyUiTransitionUtility.Hide(popupMasterPanel);
        }
    }

    /// <summary>
    /// Unlike CloseScanQrModalSilently, this also re-enables inputs and hides the master panel when
    /// nothing else is open.
    /// </summary>
    public void CloseScanQrModal()
    {
        CloseScanQrModalSilently();
        EnableLoginInputs();
        if (!HasActivePopupPanels())
        {
            LobbyUiTransitionUtility.Hide(popupMasterPanel);
        }
    }

    private void CloseScanQrModalSilently()
    {
        if (scanQrScanner != null)
        {
            scanQrScanner.CancelScan();
        }
    }

    /// <summary>
    /// Writes to GUIUtility.systemCopyBuffer, the system clipboard. Missing or empty text is
    /// skipped, so the clipboard keeps its previous content.
    /// </summary>
    public void CopyPreparedLoginLinkToClipboard()
    {
        if (copyLoginLinkInput == null || string.IsNullOrEmpty(copyLoginLinkInput.text))
        {
            return;
        }

        GUIUtility.systemCopyBuffer = copyLoginLinkInput.text;
    }

    private void HideCopyLoginLinkCopiedState()
    {
        if (copyLoginLinkCopiedState != null)
        {
            copyLoginLinkCopiedState.SetActive(false);
        }
    }

    /// <summary>
    /// Bumping the counter invalidates any callback holding the old attempt number, even when no QR
    /// login is pending.
    /// </summary>
    private void ClearPendingQrAccountTokenLogin()
    {
        qrAccountAttempt++;
        pendingQrAccountTokenLogin = false;
        pendingQrAccountToken = null;
    }

    /// <summary>
    /// Shows the error panel, then overwrites its generic text. A result message starting with
    /// ConnectionError or ProtocolError gets the connection text. Anything else gets the
    /// generate-a-new-QR text, including a null response or a null message, which become an empty
    /// string.
    /// </summary>
    private void DisplayQrLoginError(GetAccountTokenResponse response)
    {
        DisplayErrorPanel();

        TextMeshProUGUI errorMessageText = errorPanel != null
            ? errorPanel.transform.Find("Error_Message")?.GetComponent<TextMeshProUGUI>()
            : null;
        if (errorMessageText == null)
        {
            return;
        }

        string resultMessage = response == null ? "" : response.resultMessage ?? "";
        bool connectionIssue = resultMessage.StartsWith("ConnectionError", StringComparison.Ordinal) ||
                               resultMessage.StartsWith("ProtocolError", StringComparison.Ordinal);
        errorMessageText.text = connectionIssue
            ? "Unable to reach AxieQuest. Check your connection and try again."
            : "This Login QR could not be verified. Log in on your phone and generate a new QR.";
    }

    /// <summary>
    /// Decides whether the master panel must stay up. It also counts the scanner and importer
    /// views, which report their own IsOpen.
    /// </summary>
    private bool HasActivePopupPanels()
    {
        return IsPopupPanelActive(connectingPanel) ||
               IsPopupPanelActive(noWalletPanel) ||
               IsPopupPanelActive(serverDownPanel) ||
               IsPopupPanelActive(needUpdatePanel) ||
               IsPopupPanelActive(errorPanel) ||
               IsPopupPanelActive(maintenancePanel) ||
               IsPopupPanelActive(copyLoginLinkModal) ||
               (scanQrScanner != null && scanQrScanner.IsOpen) ||
               (qrImporter != null && qrImporter.IsOpen);
    }

    /// <summary>
    /// A null panel counts as inactive, so unassigned panels never keep the master panel open.
    /// </summary>
    private bool IsPopupPanelActive(GameObject panel)
    {
        return panel != null && panel.activeSelf;
    }
}
