/*
 * Runs a browser-based OAuth sign-in: it opens the system browser at the authorization endpoint,
 * listens on a local HTTP port for the redirect, and passes the returned code on for a token
 * exchange. Auth picks a random free port, builds a state value from a fresh GUID and the local
 * redirect URI, opens the browser, then starts a one-shot listener. That listener's callback is
 * marshalled onto the captured SynchronizationContext, answers the browser with a static page,
 * closes the listener and checks the query's error and state before exchanging the code.
 * ListenFragment and ListenQuery are separate fixed-port listeners, and the fragment page forwards
 * its hash parameters to the query port.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using Newtonsoft.Json;

public class MavisIdController : MonoBehaviour
{

    /// <summary>
    /// Set by Auth and compared with the returned state parameter in HandleAuthResponse; a response
    /// whose state differs is not exchanged for a token.
    /// </summary>
    public string _state;
    private const string url = "https://athena.skymavis.com/oauth2/auth?response_type=code&scope=openid+offline_access&client_id=";
    public string _listenUri = "";
    public string _proxyRedirectUri = "";
    private const string redirectUrl = "https://www.game-login.example/auth/callback";
    /// <summary>
    /// Overwritten by whichever handler ran last, so it holds only the most recent request and
    /// response.
    /// </summary>
    public HttpListenerContext context;
	public LoginController loginController;

    public void SignInSSO(UnityAction callbackAction)
    {
        // A new GUID per attempt makes each generated state value distinct.
        var uuid = Guid.NewGuid().ToString();
        this.Auth(uuid);
    }

    public void Auth(string uuid)
    {
        // Must run first: GenerateState reads _proxyRedirectUri and Listen reads _listenUri, both
        // set here.
        SetupProxyRedirect();
        _state = SSOUtil.GenerateState(
            uuid,
            _proxyRedirectUri
        );
        AuthState();

		Listen();

	}

   public void ListenFragment()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:9898/auth/callback/");
            listener.Start();
            // The callback is sent back to this captured context, so the handler runs on the
            // thread that started listening rather than a thread-pool thread.
            SynchronizationContext synchronizationContext = SynchronizationContext.Current;
            IAsyncResult result = listener.BeginGetContext(new AsyncCallback((IAsyncResult result) =>
                synchronizationContext.Send(new SendOrPostCallback(this.HandleHttpListenerCallbackFragment), result)), listener);
            // When the app does not run in background, the calling thread blocks on the wait
            // handle until a request arrives.
            if (!Application.runInBackground)
            {
                result.AsyncWaitHandle.WaitOne();
            }
        }



    public void ListenQuery()
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:8989/auth/callback/");
        listener.Start();
        SynchronizationContext synchronizationContext = SynchronizationContext.Current;
        IAsyncResult result = listener.BeginGetContext(new AsyncCallback((IAsyncResult result) =>
            synchronizationContext.Send(new SendOrPostCallback(this.HandleHttpListenerCallbackQuery), result)), listener);
        if (!Application.runInBackground)
        {
            result.AsyncWaitHandle.WaitOne();
        }
    }

     void HandleHttpListenerCallbackFragment(object state)
        {
            IAsyncResult result = (IAsyncResult)state;
            HttpListener listener = (HttpListener)result.AsyncState;
			context = listener.EndGetContext(result);
            HttpListenerResponse response = context.Response;
            // Browsers never send the URL fragment to the server, so this page reads it in script
            // and, if it holds access_token, reloads to the port 8989 listener with the fragment
            // as a query string.
            var responseString =
@"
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
            var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;
            var responseOutput = response.OutputStream;
            responseOutput.Write(buffer, 0, buffer.Length);
            responseOutput.Close();
            // Each listener serves exactly one request and is closed after replying.
            listener.Close();

            Debug.Log(context.Request.Url);
            Debug.Log(context.Request.RawUrl);
            Debug.Log(Application.absoluteURL);
        }

    void HandleHttpListenerCallbackQuery(object state)
    {
        IAsyncResult result = (IAsyncResult)state;
        HttpListener listener = (HttpListener)result.AsyncState;
        context = listener.EndGetContext(result);
        HttpListenerResponse response = context.Response;
        var responseString =
        "<html><head><style>body {background-color: #f2f5fa; display: flex; align-items: center; justify-content: center; height: 100vh;} .message-box { background-color: #ffffff; border: 1px solid #cccccc; padding: 20px; text-align: center; font-family: Arial, sans-serif;}</style></head><body><div class='message-box'><h1>Login Successful</h1><p>Please close the browser tab and return to Axie Quest.</p></div></body></html>.";
        var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;
        var responseOutput = response.OutputStream;
        responseOutput.Write(buffer, 0, buffer.Length);
        responseOutput.Close();
        listener.Close();

        Debug.Log(context.Request.QueryString.Count);
        // Logs only whether an access token was present, never its value.
        Debug.Log("access_token=" + (context.Request.QueryString.Get("access_token") != null ? "<redacted>" : "<none>"));
    }

    private void Listen()
	{
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(_listenUri);
		listener.Start();
		SynchronizationContext synchronizationContext = SynchronizationContext.Current;
		listener.BeginGetContext(new AsyncCallback((IAsyncResult result) =>
			synchronizationContext.Send(new SendOrPostCallback(this.HandleHttpListenerCallback), result)), listener);
	}


	private void HandleHttpListenerCallback(object state)
	{
		IAsyncResult result = (IAsyncResult)state;
		HttpListener listener = (HttpListener)result.AsyncState;
		context = listener.EndGetContext(result);
		HttpListenerResponse response = context.Response;
		var responseString =
		"<html><head><style>body {background-color: #f2f5fa; display: flex; align-items: center; justify-content: center; height: 100vh;} .message-box { background-color: #ffffff; border: 1px solid #cccccc; padding: 20px; text-align: center; font-family: Arial, sans-serif;}</style></head><body><div class='message-box'><h1>Login Successful</h1><p>Please close the browser tab and return to Axie Quest.</p></div></body></html>.";
		var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
		response.ContentLength64 = buffer.Length;
		var responseOutput = response.OutputStream;
		responseOutput.Write(buffer, 0, buffer.Length);
		responseOutput.Close();
		listener.Close();

		// The browser gets its page before the parameters are processed.
		HandleAuthResponse(context.Request.QueryString);
    }

	public void SetupProxyRedirect()
	{
		_listenUri = String.Format("http://localhost:{0}/", SSOUtil.GetRandomUnusedPort());
		_proxyRedirectUri = _listenUri + "auth/callback";
	}

	private void AuthState()
        {
            String clientId = "YOUR_CLIENT_ID";
            // Falls back to the placeholder client id when no SSO client is configured.
            if(AxieSessionHelper.GetSSOClient()!=null)
            {
                clientId = AxieSessionHelper.GetSSOClient();
            }
            // The redirect_uri sent is the fixed hosted callback, not the local one; the local URI
            // reaches the flow only inside the state value.
            Application.OpenURL(url + clientId + "&redirect_uri=https://www.game-login.example/auth/callback&state=" + _state);
        }

        private void HandleAuthResponse(NameValueCollection parameters)
        {
			// An error response skips both the state check and the token exchange.
			if (parameters.Get("error") != null)
			{
				this.Callback();
				return;
			}
            // A missing state parameter is null and compares unequal to a non-null _state.
            if (string.Equals(parameters.Get("state"), _state))
            {
                var code = parameters.Get("code");
                var scope = parameters.Get("scope");


                // Callback is passed as the completion for the token request instead of being
                // called here.
                APIHelper.GetTokenAccount(code, Callback);
                return;
            }
            this.Callback();
        }


	/// <summary>
	/// Every path out of HandleAuthResponse ends up here, or hands this method on as the token
	/// request's completion.
	/// </summary>
	public void Callback()
	{
		loginController.CheckLoginResult();
	}
}
