using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class SSOController : MonoBehaviour
{
    private const string storeLoginPath = "/auth/login";
    private const string defaultLocalAuthUrl = "http://localhost:3000";
    private const string defaultProductionAuthUrl = "https://www.game-store.example";
    private const string externalAuthBridgePrefix = "axq.openExternal:";
    private const string walletPollingAuthBridgePrefix = "axq.startWalletPolling:";
    private const string roninWalletInAppBrowserHost = "wallet.roninchain.com";
    private const string roninWalletInAppBrowserPath = "/in_app_browser";
    private const string roninWalletAppContext = "ronin";
    public string _state;
    public string _listenUri = "";
    public string _proxyRedirectUri = "";
    public HttpListenerContext context;
    public LoginController loginController;
    private HttpListener desktopHttpListener;
    private string pendingDesktopAuthUrl = "";
    private bool hasPendingDesktopAuthSession = false;
    private bool authResponseHandled = false;
    private int authAttemptVersion = 0;
    private RoninWalletPollingLoginController roninWalletPollingLoginController;

    public void SignInSSO (UnityAction callbackAction) {
        Auth(Guid.NewGuid().ToString());
    }

    public string PrepareDesktopCopyLoginUrl () {
        return EnsurePendingDesktopAuthSession(Guid.NewGuid().ToString());
    }

    public void Auth(string uuid)
    {
        string pendingAuthUrl = EnsurePendingDesktopAuthSession(uuid);
        if (!string.IsNullOrEmpty(pendingAuthUrl))
        {
            OpenAuthUrl(pendingAuthUrl);
        }
    }

    // this is called by the new tab upon receiving the response back from the SSO - included JS to parse url fragment
    public void ListenFragment ()
    {
        HttpListener httpListener = new HttpListener();
        // These fixed ports must match the redirect the page forwards to and the one the provider
        // returns to.
        httpListener.Prefixes.Add("http://localhost:9898/auth/callback/");
        httpListener.Start();

        // The callback runs on a listener thread. Send marshals the handler back onto the captured
        // context, which is the Unity main thread when called from there.
        var sync = SynchronizationContext.Current;
        var asyncResult = httpListener.BeginGetContext(result => {
            sync.Send(
                HandleHttpListenerCallbackFragment,
                result
            );
        }, httpListener);

        if (!Application.runInBackground) {
            asyncResult.AsyncWaitHandle.WaitOne ();
        }
    }

    // this is called by the new tab upon receiving the response back from the SSO - auth params are set as query arguments
    public void ListenQuery ()
    {
        HttpListener httpListener = new HttpListener();
        httpListener.Prefixes.Add("http://localhost:8989/auth/callback/");
        httpListener.Start();

        var sync = SynchronizationContext.Current;
        var asyncResult = httpListener.BeginGetContext(result => {
            sync.Send(
                HandleHttpListenerCallbackQuery,
                result
            );
        }, httpListener);

        if (!Application.runInBackground) {
            asyncResult.AsyncWaitHandle.WaitOne ();
        }
    }

    private void HandleHttpListenerCallbackFragment(System.Object state) {
        IAsyncResult result = (IAsyncResult)state;
        HttpListener listener = (HttpListener)result.AsyncState;
        context = listener.EndGetContext(result);

        HttpListenerResponse response = context.Response;

        // A URL fragment never reaches the server. This page reads it in the browser and forwards
        // it as a query string to the port-8989 listener started by ListenQuery.
        string responseString = @"
			<html><body>
			<script>
			const hash = window.location.hash.substr(1);
			const params = new URLSearchParams(hash);
			if(params.get('access_token')) {
			console.log('abc');
			window.location = ""http://localhost:8989/auth/callback?"" + hash;
			}
			</script>
			</body></html>";

        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;

        System.IO.Stream output = response.OutputStream;
        output.Write(buffer, 0, buffer.Length);
        output.Close();
        listener.Close();
    }

    private void HandleHttpListenerCallbackQuery(System.Object state) {
        IAsyncResult result = (IAsyncResult)state;
        HttpListener listener = (HttpListener)result.AsyncState;
        context = listener.EndGetContext(result);

        HttpListenerResponse response = context.Response;

        string responseString = "<html><head><style>body {background-color: #f2f5fa; display: flex; align-items: center; justify-content: center; height: 100vh;} .message-box { background-color: #ffffff; border: 1px solid #cccccc; padding: 20px; text-align: center; font-family: Arial, sans-serif;}</style></head><body><div class='message-box'><h1>Return to Axie Quest</h1><p>Your login response has been received. You can close this tab.</p></div></body></html>.";
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;

        System.IO.Stream output = response.OutputStream;
        output.Write(buffer, 0, buffer.Length);
        output.Close();
        listener.Close();
    }

    void Listen()
    {
        if (string.IsNullOrEmpty(_listenUri))
        {
            return;
        }

        if (IsDesktopHttpListenerActive())
        {
            return;
        }

        desktopHttpListener = new HttpListener();
        desktopHttpListener.Prefixes.Add(_listenUri);
        desktopHttpListener.Start();

        var sync = SynchronizationContext.Current;
        desktopHttpListener.BeginGetContext(result => {
            sync.Send(
                HandleHttpListenerCallback,
                result
            );
        }, desktopHttpListener);
    }

    void HandleHttpListenerCallback(System.Object state)
    {
        IAsyncResult result = (IAsyncResult)state;
        HttpListener listener = (HttpListener)result.AsyncState;
        try
        {
            // EndGetContext throws once the listener has been closed by a clear or cancel. The
            // pending wait simply ends.
            context = listener.EndGetContext(result);
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        catch (HttpListenerException)
        {
            return;
        }

        // A request with the wrong path or state gets a 400. The listener is re-armed so the
        // genuine callback can still arrive on the same port.
        if (context.Request.Url.AbsolutePath != "/auth/callback" || !IsExpectedAuthState(context.Request.QueryString))
        {
            context.Response.StatusCode = 400;
            context.Response.Close();

            var sync = SynchronizationContext.Current;
            listener.BeginGetContext(next => {
                sync.Send(
                    HandleHttpListenerCallback,
                    next
                );
            }, listener);
            return;
        }

        HttpListenerResponse response = context.Response;

        string responseString = "<html><head><style>body {background-color: #f2f5fa; display: flex; align-items: center; justify-content: center; height: 100vh;} .message-box { background-color: #ffffff; border: 1px solid #cccccc; padding: 20px; text-align: center; font-family: Arial, sans-serif;}</style></head><body><div class='message-box'><h1>Return to Axie Quest</h1><p>Your login response has been received. You can close this tab.</p></div></body></html>.";
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;

        System.IO.Stream output = response.OutputStream;
        output.Write(buffer, 0, buffer.Length);
        output.Close();
        // The listener serves exactly one valid callback. The field is only cleared if it still
        // refers to this listener, so a newer session's listener is not dropped.
        listener.Close();
        if (desktopHttpListener == listener)
        {
            desktopHttpListener = null;
        }

        HandleAuthResponse(context.Request.QueryString);
    }

    public void SetupProxyRedirect ()
    {
        _listenUri = String.Format("http://localhost:{0}/", SSOUtil.GetRandomUnusedPort());
        _proxyRedirectUri = _listenUri + "auth/callback";
    }

    void AuthState()
    {
        OpenAuthUrl(BuildAuthUrl());
    }

    public void HandleAuthUrl (string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri requestedUri))
        {
            Debug.LogWarning("Rejected invalid auth callback URL.");
            return;
        }

        NameValueCollection parameters = HttpUtility.ParseQueryString(requestedUri.Query);
        HandleAuthResponse(parameters);
    }

    public bool TryHandleInAppBrowserAuthUrl (string url)
    {
        // Returning false lets the browser keep handling URLs that are not the game's callback
        // scheme, or that carry a foreign state.
        if (!IsAxieQuestAuthCallbackUrl(url))
        {
            return false;
        }

        Uri requestedUri = new Uri(url);
        NameValueCollection parameters = HttpUtility.ParseQueryString(requestedUri.Query);
        if (!IsExpectedAuthState(parameters))
        {
            return false;
        }

        // The browser is closed before the response is processed.
        InAppBrowser.ClearCache();
        InAppBrowser.CloseBrowser();
        HandleAuthUrl(url);
        return true;
    }

    /// <summary>
    /// An empty _state never matches. After a clear, every callback is rejected until a new session
    /// starts.
    /// </summary>
    private bool IsExpectedAuthState (NameValueCollection parameters)
    {
        return parameters != null
            && !string.IsNullOrEmpty(_state)
            && string.Equals(parameters.Get("state"), _state, StringComparison.Ordinal);
    }

    private void HandleAuthResponse (NameValueCollection parameters)
    {
        if (authResponseHandled || !IsExpectedAuthState(parameters))
        {
            return;
        }

        // This is set before anything else. A second callback for the same state, for example the
        // local listener and a deep link both firing, is then ignored.
        authResponseHandled = true;
        string resultCode = parameters.Get("resultCode");
        string errorCode = parameters.Get("error");
        // Both spellings are accepted. The camelCase key wins when both are present.
        string accountToken = parameters.Get("accountTokenId") ?? parameters.Get("account_token_id");
        // This must come after the state check and the parameter reads, because clearing empties
        // _state and closes the listener.
        ClearPendingDesktopAuthSession();

        if (!string.IsNullOrEmpty(errorCode) || string.IsNullOrEmpty(accountToken))
        {
            if (APIHelper.instance != null)
            {
                APIHelper.instance.getAccountTokenResponse = new GetAccountTokenResponse()
                {
                    resultCode = resultCode == "3" ? "3" : "2",
                    resultMessage = "Authentication did not complete. Please sign in again."
                };
            }
            Callback();
            return;
        }

        // The version is captured after ClearPendingDesktopAuthSession has already bumped it. The
        // lookup only completes if no later clear or new session happens before it returns.
        int attempt = authAttemptVersion;
        APIHelper.GetAccountByTokenIfCurrent(accountToken, Callback, () => attempt == authAttemptVersion);
    }

    public void Callback ()
    {
        if (loginController != null)
        {
            loginController.CheckLoginResult();
        }
    }

    private string BuildAuthUrl ()
    {
        string storeBaseUrl = ResolveStoreAuthBaseUrl();
        if (string.IsNullOrEmpty(storeBaseUrl))
        {
            return "";
        }

        // Both values are URL-escaped. A null client id is sent as an empty value.
        return BuildStoreLoginBaseUrl(storeBaseUrl) + "?state=" + UnityWebRequest.EscapeURL(_state) + "&client_id=" + UnityWebRequest.EscapeURL(AxieSessionHelper.GetSSOClient() ?? "");
    }

    public bool HandleInAppBrowserBridgeMessage (string callback)
    {
        if (string.IsNullOrEmpty(callback))
        {
            return false;
        }

        if (callback.StartsWith(walletPollingAuthBridgePrefix, StringComparison.Ordinal))
        {
            return HandleWalletPollingBridgeMessage(callback.Substring(walletPollingAuthBridgePrefix.Length));
        }

        if (!callback.StartsWith(externalAuthBridgePrefix, StringComparison.Ordinal))
        {
            return false;
        }

        string encodedAuthUrl = callback.Substring(externalAuthBridgePrefix.Length);
        // The prefix matched, so the message is reported as handled (true) even when it is
        // rejected. This keeps it from being processed further.
        if (!TryDecodeBase64Url(encodedAuthUrl, out string decodedAuthUrl) || !IsValidExternalAuthUrl(decodedAuthUrl))
        {
            Debug.LogWarning("Rejected external auth bridge message.");
            return true;
        }

        Application.OpenURL(BuildExternalAuthLaunchUrl(decodedAuthUrl));
        return true;
    }

    private bool HandleWalletPollingBridgeMessage (string encodedUrl)
    {
        if (!TryDecodeBase64Url(encodedUrl, out string decodedUrl) || !IsValidWalletPollingStoreAuthUrl(decodedUrl))
        {
            Debug.LogWarning("Rejected wallet polling auth bridge message.");
            return true;
        }

        if (roninWalletPollingLoginController == null)
        {
            // The polling component is added on first use and reused afterwards.
            roninWalletPollingLoginController = gameObject.AddComponent<RoninWalletPollingLoginController>();
        }
        roninWalletPollingLoginController.SignIn(_state, loginController, Callback);
        return true;
    }

    private bool TryDecodeBase64Url (string encoded, out string decoded)
    {
        decoded = "";
        if (string.IsNullOrEmpty(encoded))
        {
            return false;
        }

        try
        {
            string normalized = encoded.Replace('-', '+').Replace('_', '/');
            // Base64url omits padding. A length of 4n+2 needs "==" and 4n+3 needs "=", while 4n+1
            // can never be valid. For example, "YWI" has length 3 and becomes "YWI=".
            switch (normalized.Length % 4)
            {
                case 2:
                    normalized += "==";
                    break;
                case 3:
                    normalized += "=";
                    break;
                case 1:
                    return false;
            }

            byte[] bytes = Convert.FromBase64String(normalized);
            decoded = Encoding.UTF8.GetString(bytes);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private bool IsValidExternalAuthUrl (string externalUrl)
    {
        if (string.IsNullOrEmpty(externalUrl) || string.IsNullOrEmpty(_state))
        {
            return false;
        }

        if (!Uri.TryCreate(externalUrl, UriKind.Absolute, out Uri requestedUri))
        {
            return false;
        }

        // A wrapped wallet-browser URL is validated through its inner "url" parameter. That
        // parameter must also carry walletApp matching roninWalletAppContext.
        if (IsRoninWalletInAppBrowserUrl(requestedUri))
        {
            NameValueCollection outerParameters = HttpUtility.ParseQueryString(requestedUri.Query);
            return IsValidStoreAuthUrl(outerParameters.Get("url"), requireRoninWalletAppContext: true);
        }

        return IsValidStoreAuthUrl(externalUrl, requireRoninWalletAppContext: false);
    }

    private bool IsRoninWalletInAppBrowserUrl (Uri requestedUri)
    {
        return requestedUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            && requestedUri.Host.Equals(roninWalletInAppBrowserHost, StringComparison.OrdinalIgnoreCase)
            && requestedUri.AbsolutePath.Equals(roninWalletInAppBrowserPath, StringComparison.OrdinalIgnoreCase);
    }

    private bool IsValidWalletPollingStoreAuthUrl (string storeAuthUrl)
    {
        return IsValidWalletPollingStoreAuthUrl(storeAuthUrl, ResolveStoreAuthBaseUrl(), _state);
    }

    public static bool IsValidWalletPollingStoreAuthUrl (string storeAuthUrl, string authBaseUrl, string activeState)
    {
        if (string.IsNullOrEmpty(storeAuthUrl) || string.IsNullOrEmpty(authBaseUrl) || string.IsNullOrEmpty(activeState))
        {
            return false;
        }

        if (!Uri.TryCreate(BuildStoreLoginBaseUrl(authBaseUrl), UriKind.Absolute, out Uri expectedAuthUri) ||
            !Uri.TryCreate(storeAuthUrl, UriKind.Absolute, out Uri requestedAuthUri))
        {
            return false;
        }

        // Scheme, host and port must equal the configured login URL. The path must be exactly
        // storeLoginPath, compared case-insensitively.
        if (!expectedAuthUri.Scheme.Equals(requestedAuthUri.Scheme, StringComparison.OrdinalIgnoreCase)
            || !expectedAuthUri.Host.Equals(requestedAuthUri.Host, StringComparison.OrdinalIgnoreCase)
            || expectedAuthUri.Port != requestedAuthUri.Port
            || !requestedAuthUri.AbsolutePath.Equals(storeLoginPath, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        NameValueCollection parameters = HttpUtility.ParseQueryString(requestedAuthUri.Query);
        // The state must equal the active one exactly. The request must also be flagged both as
        // in-app and as wallet polling.
        return parameters.Get("state") == activeState
            && parameters.Get("inApp") == "1"
            && parameters.Get("walletPoll") == "1";
    }

    private bool IsValidStoreAuthUrl (string storeAuthUrl, bool requireRoninWalletAppContext)
    {
        if (string.IsNullOrEmpty(storeAuthUrl))
        {
            return false;
        }

        string storeBaseUrl = ResolveStoreAuthBaseUrl();
        if (string.IsNullOrEmpty(storeBaseUrl))
        {
            return false;
        }

        if (!Uri.TryCreate(BuildStoreLoginBaseUrl(storeBaseUrl), UriKind.Absolute, out Uri expectedAuthUri) ||
            !Uri.TryCreate(storeAuthUrl, UriKind.Absolute, out Uri requestedAuthUri))
        {
            return false;
        }

        if (!expectedAuthUri.Scheme.Equals(requestedAuthUri.Scheme, StringComparison.OrdinalIgnoreCase)
            || !expectedAuthUri.Host.Equals(requestedAuthUri.Host, StringComparison.OrdinalIgnoreCase)
            || expectedAuthUri.Port != requestedAuthUri.Port
            || !requestedAuthUri.AbsolutePath.Equals(storeLoginPath, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        NameValueCollection requestedParameters = HttpUtility.ParseQueryString(requestedAuthUri.Query);
        // Besides the active state, a direct store URL must carry walletIntent=1.
        if (requestedParameters.Get("state") != _state || requestedParameters.Get("walletIntent") != "1")
        {
            return false;
        }

        return !requireRoninWalletAppContext || requestedParameters.Get("walletApp") == roninWalletAppContext;
    }

    private string BuildExternalAuthLaunchUrl (string externalUrl)
    {
        // URLs that cannot be parsed, or that are already wrapped, are launched unchanged.
        if (!Uri.TryCreate(externalUrl, UriKind.Absolute, out Uri requestedUri) || IsRoninWalletInAppBrowserUrl(requestedUri))
        {
            return externalUrl;
        }

        NameValueCollection parameters = HttpUtility.ParseQueryString(requestedUri.Query);
        // The inner URL gains walletApp so that, once wrapped, it passes the stricter check used
        // for wrapped URLs.
        parameters.Set("walletApp", roninWalletAppContext);

        UriBuilder builder = new UriBuilder(requestedUri);
        builder.Query = parameters.ToString();
        string innerUrl = builder.Uri.ToString();

        return "https://wallet.roninchain.com/in_app_browser?url=" + UnityWebRequest.EscapeURL(innerUrl);
    }

    private bool IsAxieQuestAuthCallbackUrl (string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out Uri requestedUri)
            && requestedUri.Scheme.Equals("axiequest", StringComparison.OrdinalIgnoreCase)
            && requestedUri.Host.Equals("auth", StringComparison.OrdinalIgnoreCase)
            && requestedUri.AbsolutePath.Equals("/callback", StringComparison.Ordinal);
    }

    public void SignInRoninWallet (UnityAction callbackAction)
    {
        SignInSSO(callbackAction);
    }

    public void CancelLogin ()
    {
        // This also invalidates any account lookup still pending for the cancelled attempt.
        ClearPendingDesktopAuthSession();
        InAppBrowser.CloseBrowser();
        if (roninWalletPollingLoginController != null)
        {
            roninWalletPollingLoginController.CancelLogin();
        }
    }

    private string ResolveStoreAuthBaseUrl ()
    {
        string configuredAuthUrl = AxieSessionHelper.GetAuthUrl();
        if (!string.IsNullOrEmpty(configuredAuthUrl))
        {
            // A configured URL wins. Otherwise the default depends on whether the API points at
            // localhost.
            return configuredAuthUrl.Trim();
        }

        return APIHelper.IsUsingLocalhostEndpoint() ? defaultLocalAuthUrl : defaultProductionAuthUrl;
    }

    private static string BuildStoreLoginBaseUrl (string authBaseUrl)
    {
        string normalized = authBaseUrl.Trim().TrimEnd('/');
        if (normalized.EndsWith(storeLoginPath, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        return normalized + storeLoginPath;
    }

    private void OpenAuthUrl (string authUrl)
    {
        if (string.IsNullOrEmpty(authUrl))
        {
            return;
        }

        InAppBrowser.DisplayOptions displayOptions = new InAppBrowser.DisplayOptions();
        InAppBrowser.EdgeInsets marginsInPx = new InAppBrowser.EdgeInsets(0, 0, 0, 0);
        displayOptions.insets = marginsInPx;
        displayOptions.setLoadWithOverviewMode = true;
        displayOptions.shouldStickToLandscape = true;

        InAppBrowser.OpenURL(authUrl, displayOptions);
    }

    private string EnsurePendingDesktopAuthSession (string uuid)
    {
        // Repeated calls, such as copying the link and then opening it, reuse the same URL, state
        // and listener. This keeps the callback matching.
        if (HasPendingDesktopAuthSession())
        {
            return pendingDesktopAuthUrl;
        }

        // Closes any stale listener and invalidates older attempts before new values are assigned.
        ClearPendingDesktopAuthSession();
        authResponseHandled = false;
        SetupProxyRedirect();
        // The state is generated after SetupProxyRedirect because it is built from the new
        // redirect URI.
        _state = SSOUtil.GenerateState(uuid, _proxyRedirectUri);
        pendingDesktopAuthUrl = BuildAuthUrl();
        // Listen needs _listenUri, which SetupProxyRedirect has just set.
        Listen();
        // The session only counts as pending when a URL was built and the listener is actually
        // listening. Otherwise the next call starts over with a fresh state and port.
        hasPendingDesktopAuthSession = !string.IsNullOrEmpty(pendingDesktopAuthUrl) && IsDesktopHttpListenerActive();
        return pendingDesktopAuthUrl;
    }

    private bool HasPendingDesktopAuthSession ()
    {
        return hasPendingDesktopAuthSession
            && !string.IsNullOrEmpty(pendingDesktopAuthUrl)
            && !string.IsNullOrEmpty(_state)
            && IsDesktopHttpListenerActive();
    }

    private bool IsDesktopHttpListenerActive ()
    {
        if (desktopHttpListener == null)
        {
            return false;
        }

        try
        {
            // A disposed listener is treated as not listening.
            return desktopHttpListener.IsListening;
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
    }

    private void ClearPendingDesktopAuthSession ()
    {
        // Bumping the version makes any account lookup still in flight from an earlier attempt
        // fail its currency check, so its result is dropped. Every clear, including cancel, has
        // this effect.
        authAttemptVersion++;

        if (desktopHttpListener != null)
        {
            try
            {
                desktopHttpListener.Close();
            }
            catch (ObjectDisposedException)
            {
            }

            desktopHttpListener = null;
        }

        pendingDesktopAuthUrl = "";
        hasPendingDesktopAuthSession = false;
        _listenUri = "";
        _proxyRedirectUri = "";
        _state = "";
    }
}
