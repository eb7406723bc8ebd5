/*
 * Runs the client's account login, wallet sign-in, web handoff, tracking and item lookup HTTP
 * calls as coroutines on the shared instance. Each public static entry point forwards to that
 * instance, either through a public StartCoroutine wrapper or by starting the coroutine directly.
 * The game-service calls build their URL from GetBaseGameServicesUrl plus a service path, set
 * headers with SetRequestHeaders, log with LogApiCall and, on success, read response headers
 * before JsonUtility parses the body. Results are mostly not returned but stored in instance
 * fields such as getAccountTokenResponse, and parameterless callbacks read those fields after they
 * fire; many calls turn transport and parse failures into response objects with resultCode "1" and
 * a message. Several calls retry up to MAX_RETRY times with a real-time delay, and a successful
 * login writes account, token and session into the session helper before an optional identify
 * event is posted to the tracking endpoint.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public partial class APIHelper : MonoBehaviour
{

    /// <summary>
    /// Shared body of the three token lookups below: it fetches the account for a token, retries
    /// until resultCode "0" or MAX_RETRY attempts, and on success fills the session helper.
    /// isCurrent is an optional liveness check. When it is given, the coroutine quits silently,
    /// with no callback and no tracking, as soon as it reports false. The request also gets a 20
    /// second timeout, and the callback runs right after the identify event is started rather than
    /// after it completes.
    /// </summary>
    private IEnumerator CallGetAccountByToken(string accessToken, UnityAction callbackAction, Func<bool> isCurrent = null)
    {
        // tryCount counts attempts already made. eventRequest lives outside the loop so that an
        // identify event built during an attempt is still there to send after the loop ends; a
        // later attempt that builds one replaces it.
        int tryCount = 0;
        bool success = false;
        EventRequest eventRequest = null;
        do
        {
            // Liveness is checked both before and after the retry delay, so a caller that moved on
            // during the wait does not trigger a fresh request.
            if (isCurrent != null && !isCurrent())
            {
                yield break;
            }
            tryCount++;
            // There is no delay before the first attempt. For example, with MAX_RETRY at 3,
            // attempts run at tryCount 1, 2 and 3, and only the second and third wait
            // API_RETRY_DELAY_SECONDS first. The wait uses real time, so a paused timeScale does
            // not stall the retry.
            if (tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            if (isCurrent != null && !isCurrent())
            {
                yield break;
            }
            // The token is URL-escaped so characters such as +, / or = reach the server intact
            // inside the query string. A new request is built on every attempt because a
            // UnityWebRequest can be sent only once; the using block disposes it before the next
            // try.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ACCOUNT_BY_TOKEN_SERVICE_NAME + "?accessToken=" + UnityWebRequest.EscapeURL(accessToken)))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);
                if (isCurrent != null)
                {
                    // UnityWebRequest.timeout is in seconds and is set only on the
                    // liveness-checked path. The plain path keeps the request's default timeout,
                    // where 0 means no timeout.
                    webRequest.timeout = 20;
                }
                UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();
                // The loop polls the operation frame by frame instead of yielding it. That lets
                // the liveness check abort the in-flight request and stop before any shared state
                // is written.
                while (!operation.isDone)
                {
                    if (isCurrent != null && !isCurrent())
                    {
                        webRequest.Abort();
                        yield break;
                    }
                    yield return null;
                }
                // A final check after completion keeps a result that arrived for a caller who is
                // no longer current from overwriting getAccountTokenResponse.
                if (isCurrent != null && !isCurrent())
                {
                    yield break;
                }
                GetAccountTokenResponse response = null;
                // Every outcome overwrites instance.getAccountTokenResponse, so after the retries
                // run out the field holds the last attempt's result. Only the Success case can set
                // success and end the loop early.
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GetAccountTokenResponse();
                        // Locally built failures use resultCode "1", which fails the "0" success
                        // test below. The message carries the transport error text.
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.getAccountTokenResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GetAccountTokenResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getAccountTokenResponse = response;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        response = new GetAccountTokenResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getAccountTokenResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string responseText = webRequest.downloadHandler.text;
                            // Response headers are read before parsing, so whatever
                            // ReadResponseHeaders records is kept even if the body then fails to
                            // parse.
                            ReadResponseHeaders(webRequest);
                            response = JsonUtility.FromJson<GetAccountTokenResponse>(responseText);
                            instance.getAccountTokenResponse = response;
                            // The server-supplied event payload is tagged with an event name and
                            // ref, then wrapped in a one-item EventRequest. This happens before
                            // the result code is checked, so a response with a non-"0" code still
                            // leaves an event to send if its body carried one.
                            if (instance.getAccountTokenResponse.eventHolder != null)
                            {
                                IdentifyEvent identifyEvent = instance.getAccountTokenResponse.eventHolder.data;
                                identifyEvent.Event = "getAccountByToken";
                                identifyEvent.Ref = "root";
                                eventRequest = new EventRequest();
                                eventRequest.events = new List<EventHolder> { instance.getAccountTokenResponse.eventHolder };
                            }
                            // Only resultCode "0" counts as a login. Any other code, or a missing
                            // one, leaves success false, and another attempt follows while
                            // attempts remain.
                            if (response != null && response.resultCode != null && response.resultCode.Equals("0"))
                            {
                                AxieSessionHelper.SetLoggedIn(true);
                                AxieSessionHelper.SetAccountWallet(response.data);
                                AxieSessionHelper.SetAccessToken(response.token);
                                // A response without a session object leaves the stored session id
                                // as it was.
                                if (response.session != null)
                                {
                                    AxieSessionHelper.SetSessionId(response.session.id);
                                }
                                success = true;
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions raised while parsing or handling the body become a
                            // failure response, and the loop retries just as it does on transport
                            // errors.
                            response = new GetAccountTokenResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.getAccountTokenResponse = response;
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);
        // On the liveness-checked path, a caller that is no longer current gets neither tracking
        // nor the callback.
        if (isCurrent != null)
        {
            if (!isCurrent())
            {
                yield break;
            }
            // The event goes out only when a tracker value is present, and it is sent with a null
            // callback, so callbackAction runs at once instead of waiting for the tracking
            // request.
            if (eventRequest != null && !string.IsNullOrEmpty(AxieSessionHelper.GetTracker()))
            {
                SendIdentifyEvent(eventRequest, null);
            }
            if (callbackAction != null)
            {
                callbackAction();
            }
        }
        else if (eventRequest != null && AxieSessionHelper.GetTracker() != null && !AxieSessionHelper.GetTracker().Equals(""))
        {
            // On the plain path the callback is handed to SendIdentifyEvent, so it fires only
            // after the tracking request finishes, whatever that request's outcome.
            SendIdentifyEvent(eventRequest, callbackAction);
        }
        else
        {
            // With no event or no tracker, the callback runs directly, once, after the last
            // attempt.
            if (callbackAction != null)
            {
                callbackAction();
            }
        }
    }

    /// <summary>
    /// This and the next two public lookups all end in CallGetAccountByToken and differ only in
    /// their names and parameter names. None of them passes isCurrent, so they all take the plain
    /// path with no timeout override and no silent cancellation.
    /// </summary>
    public static void GetAccountByAccessToken(string accessToken, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetAccountByAccessToken(accessToken, callbackAction);
    }

    public void StartCoroutineCallGetAccountByAccessToken(string accessToken, UnityAction callbackAction)
    {
        // The coroutine belongs to this MonoBehaviour, so it stops if the component's GameObject
        // is deactivated or destroyed before the request completes.
        StartCoroutine(instance.CallGetAccountByAccessToken(accessToken, callbackAction));
    }

    private IEnumerator CallGetAccountByAccessToken(string accessToken, UnityAction callbackAction)
    {
        return CallGetAccountByToken(accessToken, callbackAction);
    }

    public static void GetWaypointAccount(string idToken, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetWaypointAccount(idToken, callbackAction);
    }

    public void StartCoroutineCallGetWaypointAccount(string idToken, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetWaypointAccount(idToken, callbackAction));
    }

    private IEnumerator CallGetWaypointAccount(string idToken, UnityAction callbackAction)
    {
        return CallGetAccountByToken(idToken, callbackAction);
    }

    public static void GetSkyMavisAccount(string accessToken, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetSkyMavisAccount(accessToken, callbackAction);
    }

    public void StartCoroutineCallGetSkyMavisAccount(string accessToken, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetSkyMavisAccount(accessToken, callbackAction));
    }

    private IEnumerator CallGetSkyMavisAccount(string accessToken, UnityAction callbackAction)
    {
        return CallGetAccountByToken(accessToken, callbackAction);
    }

    public static void GetWalletLoginChallenge(string roninAddress, string requestUrl, UnityAction<WalletLoginChallengeResponseObj> callbackAction)
    {
        instance.StartCoroutine(instance.CallGetWalletLoginChallenge(roninAddress, requestUrl, callbackAction));
    }

    /// <summary>
    /// Requests a sign-in challenge for a wallet address. Unlike the token lookups, the callback
    /// receives the final response object directly; the same object is also kept in
    /// walletLoginChallengeResponse.
    /// </summary>
    private IEnumerator CallGetWalletLoginChallenge(string roninAddress, string requestUrl, UnityAction<WalletLoginChallengeResponseObj> callbackAction)
    {
        int tryCount = 0;
        bool success = false;
        // The request body is serialized once, before the loop, and reused on every attempt.
        string payload = JsonUtility.ToJson(new WalletLoginChallengeRequestObj(roninAddress, requestUrl, "/"));
        do
        {
            tryCount++;
            if (tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            using UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + WALLET_AUTH_CHALLENGE_SERVICE_NAME, "POST");
            // Each attempt builds a fresh POST with a raw UTF-8 body and a buffered download,
            // because a request cannot be sent twice.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
            webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            SetRequestHeaders(webRequest);
            LogApiCall(webRequest);
            yield return webRequest.SendWebRequest();
            WalletLoginChallengeResponseObj response = null;
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                    response = BuildWalletLoginChallengeError("ConnectionError");
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    response = BuildWalletLoginChallengeError("DataProcessingError [" + webRequest.error + "]");
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    response = BuildWalletLoginChallengeError("ProtocolError [" + webRequest.error + "]");
                    break;
                case UnityWebRequest.Result.Success:
                    try
                    {
                        ReadResponseHeaders(webRequest);
                        response = JsonUtility.FromJson<WalletLoginChallengeResponseObj>(webRequest.downloadHandler.text);
                    }
                    catch (Exception e)
                    {
                        response = BuildWalletLoginChallengeError("Exception [" + e.Message + "]");
                    }
                    break;
            }
            instance.walletLoginChallengeResponse = response;
            // Any result other than "0" is retried until MAX_RETRY attempts have run. That
            // includes the locally built failures and a null parse.
            success = response != null && response.resultCode == "0";
        } while (!success && tryCount < MAX_RETRY);
        // The callback gets whatever the last attempt stored, whether it succeeded or not.
        if (callbackAction != null)
        {
            callbackAction(instance.walletLoginChallengeResponse);
        }
    }

    /// <summary>
    /// Failure responses carry resultCode "1", so they fail the "0" success check and lead to a
    /// retry.
    /// </summary>
    private static WalletLoginChallengeResponseObj BuildWalletLoginChallengeError(string message)
    {
        return new WalletLoginChallengeResponseObj
        {
            resultCode = "1",
            resultMessage = message
        };
    }

    public static void CompleteWalletLogin(string roninAddress, string message, string signature, UnityAction callbackAction)
    {
        instance.StartCoroutine(instance.CallCompleteWalletLogin(roninAddress, message, signature, callbackAction));
    }

    /// <summary>
    /// Posts the address, signed message and signature to finish wallet sign-in. On success it
    /// updates the session helper the same way the token lookups do. It stores the result in
    /// getAccountTokenResponse, so code that reads that field sees the outcome of whichever login
    /// path ran last.
    /// </summary>
    private IEnumerator CallCompleteWalletLogin(string roninAddress, string message, string signature, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;
        EventRequest eventRequest = null;
        string payload = JsonUtility.ToJson(new WalletLoginCompleteRequestObj(roninAddress, message, signature));
        do
        {
            tryCount++;
            if (tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            using UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + WALLET_AUTH_COMPLETE_SERVICE_NAME, "POST");
            byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
            webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            SetRequestHeaders(webRequest);
            LogApiCall(webRequest);
            yield return webRequest.SendWebRequest();
            GetAccountTokenResponse response = null;
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                    response = BuildWalletLoginCompleteError("ConnectionError");
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    response = BuildWalletLoginCompleteError("DataProcessingError [" + webRequest.error + "]");
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    response = BuildWalletLoginCompleteError("ProtocolError [" + webRequest.error + "]");
                    break;
                case UnityWebRequest.Result.Success:
                    try
                    {
                        ReadResponseHeaders(webRequest);
                        response = JsonUtility.FromJson<GetAccountTokenResponse>(webRequest.downloadHandler.text);
                        // Unlike the token path, the event is built only when the parsed response
                        // is not null. It is tagged with this flow's own event name.
                        if (response != null && response.eventHolder != null)
                        {
                            IdentifyEvent identifyEvent = response.eventHolder.data;
                            identifyEvent.Event = "roninWalletLogin";
                            identifyEvent.Ref = "root";
                            eventRequest = new EventRequest
                            {
                                events = new List<EventHolder> { response.eventHolder }
                            };
                        }
                        if (response != null && response.resultCode == "0")
                        {
                            AxieSessionHelper.SetLoggedIn(true);
                            AxieSessionHelper.SetAccountWallet(response.data);
                            AxieSessionHelper.SetAccessToken(response.token);
                            if (response.session != null)
                            {
                                AxieSessionHelper.SetSessionId(response.session.id);
                            }
                            success = true;
                        }
                    }
                    catch (Exception e)
                    {
                        response = BuildWalletLoginCompleteError("Exception [" + e.Message + "]");
                    }
                    break;
            }
            // The response is stored after the switch, once per attempt. A successful attempt's
            // response is therefore what remains when the loop exits.
            instance.getAccountTokenResponse = response;
        } while (!success && tryCount < MAX_RETRY);
        // The identify event is sent only when the tracker is non-empty. In that case the callback
        // waits for the tracking request; otherwise it runs at once.
        if (eventRequest != null && !string.IsNullOrEmpty(AxieSessionHelper.GetTracker()))
        {
            SendIdentifyEvent(eventRequest, callbackAction);
        }
        else if (callbackAction != null)
        {
            callbackAction();
        }
    }

    private static GetAccountTokenResponse BuildWalletLoginCompleteError(string message)
    {
        return new GetAccountTokenResponse
        {
            resultCode = "1",
            resultMessage = message
        };
    }

    public static void StartMobileWalletLogin(string state, UnityAction<MobileWalletLoginStartResponseObj> callbackAction)
    {
        instance.StartCoroutine(instance.CallStartMobileWalletLogin(state, callbackAction));
    }

    /// <summary>
    /// A single-shot request with no retry. The start response, or a resultCode "1" failure built
    /// locally, goes both to mobileWalletLoginStartResponse and straight to the callback.
    /// </summary>
    private IEnumerator CallStartMobileWalletLogin(string state, UnityAction<MobileWalletLoginStartResponseObj> callbackAction)
    {
        string payload = JsonUtility.ToJson(new MobileWalletLoginStartRequestObj(state));
        using UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + MOBILE_WALLET_AUTH_START_SERVICE_NAME, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        SetRequestHeaders(webRequest);
        LogApiCall(webRequest);
        yield return webRequest.SendWebRequest();
        MobileWalletLoginStartResponseObj response = null;
        switch (webRequest.result)
        {
            case UnityWebRequest.Result.ConnectionError:
                response = BuildMobileWalletLoginStartError("ConnectionError");
                break;
            case UnityWebRequest.Result.DataProcessingError:
                response = BuildMobileWalletLoginStartError("DataProcessingError [" + webRequest.error + "]");
                break;
            case UnityWebRequest.Result.ProtocolError:
                response = BuildMobileWalletLoginStartError("ProtocolError [" + webRequest.error + "]");
                break;
            case UnityWebRequest.Result.Success:
                try
                {
                    ReadResponseHeaders(webRequest);
                    response = JsonUtility.FromJson<MobileWalletLoginStartResponseObj>(webRequest.downloadHandler.text);
                }
                catch (Exception e)
                {
                    response = BuildMobileWalletLoginStartError("Exception [" + e.Message + "]");
                }
                break;
        }
        instance.mobileWalletLoginStartResponse = response;
        if (callbackAction != null)
        {
            callbackAction(response);
        }
    }

    private static MobileWalletLoginStartResponseObj BuildMobileWalletLoginStartError(string message)
    {
        return new MobileWalletLoginStartResponseObj
        {
            resultCode = "1",
            resultMessage = message
        };
    }

    public static void PollMobileWalletLogin(string sessionId, string pollToken, UnityAction<MobileWalletLoginPollResponseObj> callbackAction)
    {
        instance.StartCoroutine(instance.CallPollMobileWalletLogin(sessionId, pollToken, callbackAction));
    }

    /// <summary>
    /// Sends exactly one poll for a mobile sign-in session and reports it. Any repetition of
    /// polling is left to the caller, since this coroutine never loops.
    /// </summary>
    private IEnumerator CallPollMobileWalletLogin(string sessionId, string pollToken, UnityAction<MobileWalletLoginPollResponseObj> callbackAction)
    {
        string payload = JsonUtility.ToJson(new MobileWalletLoginPollRequestObj(sessionId, pollToken));
        using UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + MOBILE_WALLET_AUTH_POLL_SERVICE_NAME, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        SetRequestHeaders(webRequest);
        LogApiCall(webRequest);
        yield return webRequest.SendWebRequest();
        MobileWalletLoginPollResponseObj response = null;
        switch (webRequest.result)
        {
            case UnityWebRequest.Result.ConnectionError:
                response = BuildMobileWalletLoginPollError("ConnectionError");
                break;
            case UnityWebRequest.Result.DataProcessingError:
                response = BuildMobileWalletLoginPollError("DataProcessingError [" + webRequest.error + "]");
                break;
            case UnityWebRequest.Result.ProtocolError:
                response = BuildMobileWalletLoginPollError("ProtocolError [" + webRequest.error + "]");
                break;
            case UnityWebRequest.Result.Success:
                try
                {
                    ReadResponseHeaders(webRequest);
                    response = JsonUtility.FromJson<MobileWalletLoginPollResponseObj>(webRequest.downloadHandler.text);
                }
                catch (Exception e)
                {
                    response = BuildMobileWalletLoginPollError("Exception [" + e.Message + "]");
                }
                break;
        }
        instance.mobileWalletLoginPollResponse = response;
        if (callbackAction != null)
        {
            callbackAction(response);
        }
    }

    private static MobileWalletLoginPollResponseObj BuildMobileWalletLoginPollError(string message)
    {
        // Besides resultCode "1", transport and parse failures set status to "failed". A caller
        // that reads only status therefore still sees a failure.
        return new MobileWalletLoginPollResponseObj
        {
            resultCode = "1",
            resultMessage = message,
            status = "failed"
        };
    }

    public static void SessionCheck(UnityAction callbackAction)
    {
        instance.StartCoroutineSessionCheck(callbackAction);
    }

    public void StartCoroutineSessionCheck(UnityAction callbackAction)
    {
        StartCoroutine(instance.CallSessionCheck(callbackAction));
    }

    /// <summary>
    /// Checks local login state first. A logged-in user gets the server check in
    /// CallSessionCheckRequest, and this coroutine waits for it to finish. Otherwise resultCode "5"
    /// is built locally without any request, and the callback runs at once.
    /// </summary>
    private IEnumerator CallSessionCheck(UnityAction callbackAction)
    {
        if (AxieSessionHelper.GetLoggedIn())
        {
            yield return CallSessionCheckRequest(callbackAction);
        }
        else
        {
            sessionCheckResponse = new SessionCheckResponseObj();
            sessionCheckResponse.resultCode = "5";
            sessionCheckResponse.resultMessage = "User is not logged in.";
            if (callbackAction != null)
            {
                callbackAction();
            }
        }
        // One extra frame is yielded before the coroutine ends, after either branch.
        yield return null;
    }

    public static void CreateWebHandoff(string accountTokenId, UnityAction<string> callbackAction)
    {
        instance.StartCoroutineCreateWebHandoff(accountTokenId, callbackAction);
    }

    public void StartCoroutineCreateWebHandoff(string accountTokenId, UnityAction<string> callbackAction)
    {
        StartCoroutine(instance.CallCreateWebHandoff(accountTokenId, callbackAction));
    }

    /// <summary>
    /// Asks the server for a handoff code tied to accountTokenId, with no retry. The callback
    /// always runs exactly once and gets the code, or the initial empty string if the request, the
    /// parse or the server result failed.
    /// </summary>
    private IEnumerator CallCreateWebHandoff(string accountTokenId, UnityAction<string> callbackAction)
    {
        string url = GetBaseGameServicesUrl() + "api/web/handoff";
        string payload = "{\"accountTokenId\":\"" + accountTokenId + "\"}";
        using UnityWebRequest webRequest = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        SetRequestHeaders(webRequest);
        // The request has a 20 second timeout.
        webRequest.timeout = 20;
        LogApiCall(webRequest);
        yield return webRequest.SendWebRequest();
        string code = "";
        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            try
            {
                ReadResponseHeaders(webRequest);
                // The parsed response is kept in webHandoffResponse before its result is checked,
                // so a rejected response can still be inspected afterwards.
                CreateWebHandoffResponse response = JsonUtility.FromJson<CreateWebHandoffResponse>(webRequest.downloadHandler.text);
                webHandoffResponse = response;
                // Logs the body length and result fields rather than the raw body.
                Debug.Log("[WebHandoff] create body | length=" + (webRequest.downloadHandler.text != null ? webRequest.downloadHandler.text.Length.ToString() : "0") + " | result=" + response.resultCode + " | " + response.resultMessage + " | ref=" + response.reference_id);
                if (response != null && response.resultCode == "0")
                {
                    code = response.code;
                    // DescribeDebugValue puts only the code's length and its last six characters
                    // in the log.
                    Debug.Log("[WebHandoff] create success | code=" + DescribeDebugValue(code) + " | reference=" + response.reference_id + " | expires=" + response.expiresIn);
                }
                else
                {
                    Debug.LogWarning("[WebHandoff] create rejected | result=" + response.resultCode + " | " + response.resultMessage);
                }
            }
            catch (Exception e)
            {
                // A parse failure leaves code empty for the callback.
                Debug.LogWarning("[WebHandoff] create parse failed | " + e.Message);
            }
        }
        else
        {
            Debug.LogWarning("[WebHandoff] create failed HTTP request | status=" + webRequest.responseCode + " | error=" + webRequest.error);
        }
        if (callbackAction != null)
        {
            callbackAction(code);
        }
    }

    public static void ConsumeWebHandoff(string code, UnityAction callbackAction)
    {
        instance.StartCoroutineConsumeWebHandoff(code, callbackAction);
    }

    public void StartCoroutineConsumeWebHandoff(string code, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallConsumeWebHandoff(code, callbackAction));
    }

    /// <summary>
    /// Redeems a handoff code for a login. On resultCode "0" it fills the session helper from the
    /// response's own fields, including hasNewAccount and a top-level sessionId. The whole response
    /// is stored in getAccountTokenResponse.
    /// </summary>
    private IEnumerator CallConsumeWebHandoff(string code, UnityAction callbackAction)
    {

        string url = GetBaseGameServicesUrl() + "api/web/handoff/consume";

        string payload = "{\"code\":\"" + code + "\"}";

        Debug.Log("[WebHandoff] consume request | code=" + DescribeDebugValue(code));

        using UnityWebRequest webRequest =
            new UnityWebRequest(url, "POST");

        byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);

        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

        webRequest.downloadHandler = new DownloadHandlerBuffer();

        SetRequestHeaders(webRequest);

        webRequest.timeout = 20;

        LogApiCall(webRequest);

        yield return webRequest.SendWebRequest();

        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            try
            {
                string responseText = webRequest.downloadHandler.text;
                ReadResponseHeaders(webRequest);

                ConsumeWebHandoffResponse handoffResponse =
                    JsonUtility.FromJson<ConsumeWebHandoffResponse>(responseText);
                // The handoff response is assigned to getAccountTokenResponse, so one field serves
                // every login path.
                getAccountTokenResponse = handoffResponse;

                Debug.Log("[WebHandoff] consume body | length=" + (responseText != null ? responseText.Length.ToString() : "0") + " | result=" + handoffResponse.resultCode + " | " + handoffResponse.resultMessage + " | eventPresent=" + (handoffResponse.eventHolder != null ? "1" : "0"));

                if (handoffResponse.resultCode == "0")
                {
                    Debug.Log("[WebHandoff] consume success | status=" + handoffResponse.status);
                    AxieSessionHelper.SetLoggedIn(true);
                    AxieSessionHelper.SetHasNewAccount(handoffResponse.hasNewAccount);
                    AxieSessionHelper.SetAccountWallet(handoffResponse.data);
                    AxieSessionHelper.SetAccessToken(handoffResponse.token);
                    AxieSessionHelper.SetSessionId(handoffResponse.sessionId);

                    // The identify event is sent only when the event holder carries both a session
                    // token and a session id. Without them the login still counts as successful,
                    // and the callback runs at the end.
                    if (!string.IsNullOrEmpty(handoffResponse.eventHolder.sessionToken) &&
                        !string.IsNullOrEmpty(handoffResponse.eventHolder.sessionId))
                    {
                        IdentifyEvent identifyEvent =
                            handoffResponse.eventHolder.data;

                        identifyEvent.Event = "webHandoff";
                        identifyEvent.Ref = "root";

                        EventRequest eventRequest = new EventRequest();
                        eventRequest.events =
                            new List<EventHolder>
                            {
                    handoffResponse.eventHolder
                            };

                        Debug.Log("[WebHandoff] sending tracking event");
                        // The callback goes to the tracking request, and yield break skips the
                        // trailing call below, so the callback fires exactly once in either
                        // branch.
                        SendIdentifyEvent(eventRequest, callbackAction);
                        yield break;
                    }
                }
                else
                {
                    Debug.LogWarning("[WebHandoff] consume rejected | result=" + handoffResponse.resultCode + " | " + handoffResponse.resultMessage);
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning("[WebHandoff] consume parse failed | " + exception.Message);
            }
        }
        else
        {
            Debug.LogWarning("[WebHandoff] consume failed HTTP request | status=" + webRequest.responseCode + " | error=" + webRequest.error);
        }

        // Reached on every other outcome: HTTP failure, parse failure, rejection, or success
        // without tracking data.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Returns a short summary of a value for logging. For example, "abcdefghij" gives
    /// len=10,suffix=efghij. "abc" gives len=3,suffix=abc, because the suffix length is capped at
    /// the string length. Null or empty input gives &lt;empty&gt;.
    /// </summary>
    private static string DescribeDebugValue(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "<empty>";
        }
        int suffixLength = Math.Min(6, value.Length);
        return "len=" + value.Length + ",suffix=" + value.Substring(value.Length - suffixLength);
    }

    public static void GetTokenAccount(string code, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetTokenAccount(code, callbackAction);
    }

    public void StartCoroutineCallGetTokenAccount(string code, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetTokenAccount(code, callbackAction));
    }

    /// <summary>
    /// Exchanges a code at the web auth callback path. It uses the same response type and the same
    /// session updates as the handoff consume, but it logs nothing. Any exception is swallowed, and
    /// the callback still runs at the end.
    /// </summary>
    private IEnumerator CallGetTokenAccount(string code, UnityAction callbackAction)
    {
        string url = GetBaseGameServicesUrl() + "web/auth/callback";

        string payload = "{\"code\":\"" + code + "\"}";

        using UnityWebRequest webRequest = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        SetRequestHeaders(webRequest);
        webRequest.timeout = 20;
        LogApiCall(webRequest);
        yield return webRequest.SendWebRequest();
        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            try
            {
                string responseText = webRequest.downloadHandler.text;
                ReadResponseHeaders(webRequest);

                ConsumeWebHandoffResponse response = JsonUtility.FromJson<ConsumeWebHandoffResponse>(responseText);
                getAccountTokenResponse = response;

                if (response.resultCode == "0")
                {
                    AxieSessionHelper.SetLoggedIn(true);
                    AxieSessionHelper.SetHasNewAccount(response.hasNewAccount);
                    AxieSessionHelper.SetAccountWallet(response.data);
                    AxieSessionHelper.SetAccessToken(response.token);
                    AxieSessionHelper.SetSessionId(response.sessionId);

                    // Follows the same rule as consume: tracking is sent only with both a session
                    // token and a session id, and yield break keeps the callback from running
                    // twice.
                    if (!string.IsNullOrEmpty(response.eventHolder.sessionToken) && !string.IsNullOrEmpty(response.eventHolder.sessionId))
                    {
                        IdentifyEvent identifyEvent = response.eventHolder.data;
                        identifyEvent.Event = "webHandoff";
                        identifyEvent.Ref = "root";

                        EventRequest eventRequest = new EventRequest();
                        eventRequest.events = new List<EventHolder> { response.eventHolder };

                        SendIdentifyEvent(eventRequest, callbackAction);
                        yield break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    public static void SendIdentifyEvent(EventRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCallSendIdentifyEvent(request, callbackAction);
    }

    public void StartCoroutineCallSendIdentifyEvent(EventRequest request, UnityAction callbackAction)
    {
        // The request is serialized here, synchronously, before the coroutine starts. Later
        // changes to the EventRequest object therefore do not alter what is sent.
        string payload = JsonUtility.ToJson(request);

        StartCoroutine(instance.CallSendIdentifyEvent(payload, callbackAction));
    }

    /// <summary>
    /// Posts the serialized event once, without retry, to SM_TRACKING_API using the tracking
    /// headers rather than the game-service ones. The outcome lands in sendIdentifyEventResponse,
    /// with transport or parse errors written into its code field. The callback runs regardless of
    /// outcome, which is why the login flows can chain their callbacks through it.
    /// </summary>
    private IEnumerator CallSendIdentifyEvent(string payload, UnityAction callbackAction)
    {
        using UnityWebRequest webRequest = new UnityWebRequest(SM_TRACKING_API, "POST");
        SetTrackingRequestHeaders(webRequest);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        LogApiCall(webRequest);
        yield return webRequest.SendWebRequest();
        EventResponse response = null;
        switch (webRequest.result)
        {
            case UnityWebRequest.Result.ConnectionError:
                response = new EventResponse();
                response.code = "ConnectionError";
                instance.sendIdentifyEventResponse = response;
                break;
            case UnityWebRequest.Result.DataProcessingError:
                response = new EventResponse();
                response.code = "DataProcessingError [" + webRequest.error + "]";
                instance.sendIdentifyEventResponse = response;
                break;
            case UnityWebRequest.Result.ProtocolError:
                response = new EventResponse();
                response.code = "ProtocolError [" + webRequest.error + "]";
                instance.sendIdentifyEventResponse = response;
                break;
            case UnityWebRequest.Result.Success:
                try
                {
                    response = JsonUtility.FromJson<EventResponse>(webRequest.downloadHandler.text);
                    instance.sendIdentifyEventResponse = response;
                }
                catch (Exception e)
                {
                    response = new EventResponse();
                    response.code = "Exception [" + e.Message + "]";
                    instance.sendIdentifyEventResponse = response;
                }
                break;
        }

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    public static void GetAxieDetail(string axieId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetAxieDetail(axieId, callbackAction);
    }

    public void StartCoroutineCallGetAxieDetail(string axieId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetAxieDetail(axieId, callbackAction));
    }

    /// <summary>
    /// Fetches one item's detail by id. It retries on transport errors, parse errors and session
    /// expiry. Any other parsed response ends the loop, whatever its resultCode.
    /// </summary>
    private IEnumerator CallGetAxieDetail(string axieId, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;
        do
        {
            tryCount++;
            if (tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_AXIE_DETAIL_SERVICE_NAME + "?axieId=" + axieId))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetAxieDetailResponse response = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GetAxieDetailResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.getAxieDetailResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GetAxieDetailResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getAxieDetailResponse = response;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        response = new GetAxieDetailResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getAxieDetailResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // JsonUtility matches JSON keys to field names, and class is a
                            // reserved word in C#, so every "class": key is renamed to "type":
                            // before parsing. string.Replace rewrites all occurrences, nested
                            // objects included.
                            string modifiedResponseText = responseText.Replace("\"class\":", "\"type\":");
                            response = JsonUtility.FromJson<GetAxieDetailResponse>(modifiedResponseText);
                            // The rewritten JSON text is also kept in axieResponseString alongside
                            // the parsed object.
                            instance.axieResponseString = modifiedResponseText;
                            instance.getAxieDetailResponse = response;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            response = new GetAxieDetailResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.getAxieDetailResponse = response;
                        }
                        // Session expiry is checked on the parsed or built result. success is
                        // cleared, and RefreshSessionIfExpired runs as a nested coroutine before
                        // the next attempt, which also waits the retry delay first. If this was
                        // the last allowed attempt, the loop still ends and the callback sees the
                        // expired result.
                        if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);
        // The callback runs once after the loop whatever the outcome, and it reads the result from
        // the stored detail response field.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    public static void GetAxieBriefList(string accountWalletId, int from, int size, string axieClass, string axiePart, bool isDelegated, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetAxieBriefList(accountWalletId, from, size, axieClass, axiePart, isDelegated, callbackAction);
    }

    public void StartCoroutineCallGetAxieBriefList(string accountWalletId, int from, int size, string axieClass, string axiePart, bool isDelegated, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetAxieBriefList(accountWalletId, from, size, axieClass, axiePart, isDelegated, callbackAction));
    }

    /// <summary>
    /// Fetches a list for an account, with from and size passed into the query unchanged. The URL
    /// is rebuilt on every attempt. For example, wallet w1, from 0, size 20, isDelegated true,
    /// class c1 and a part filter that StringUtil.IsNotBlank rejects give
    /// ?accountWalletId=w1&amp;from=0&amp;size=20&amp;delegated=true&amp;axieClass=c1 after the
    /// base URL and service path.
    /// </summary>
    private IEnumerator CallGetAxieBriefList(string accountWalletId, int from, int size, string axieClass, string axiePart, bool isDelegated, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;
        do
        {
            tryCount++;
            if (tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            string url = GetBaseGameServicesUrl() + GET_AXIE_BRIEF_LIST_SERVICE_NAME + "?accountWalletId=" + accountWalletId + "&from=" + from.ToString() + "&size=" + size.ToString() + ((!isDelegated) ? "" : "&delegated=true");
            // Each filter is appended only when StringUtil.IsNotBlank accepts it. delegated=true
            // is added only when isDelegated is set.
            if (StringUtil.IsNotBlank(axieClass))
            {
                url = url + "&axieClass=" + axieClass;
            }
            if (StringUtil.IsNotBlank(axiePart))
            {
                url = url + "&axiePart=" + axiePart;
            }
            using UnityWebRequest webRequest = UnityWebRequest.Get(url);
            SetRequestHeaders(webRequest);
            LogApiCall(webRequest);
            yield return webRequest.SendWebRequest();
            GetAxieListResponse response = null;
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                    response = new GetAxieListResponse();
                    response.resultCode = "1";
                    response.resultMessage = "ConnectionError";
                    instance.getAxieBriefListResponse = response;
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    response = new GetAxieListResponse();
                    response.resultCode = "1";
                    response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                    instance.getAxieBriefListResponse = response;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    response = new GetAxieListResponse();
                    response.resultCode = "1";
                    response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                    instance.getAxieBriefListResponse = response;
                    break;
                case UnityWebRequest.Result.Success:
                    try
                    {
                        string responseText = webRequest.downloadHandler.text;
                        ReadResponseHeaders(webRequest);
                        // Same key rewrite as the detail call. Here only the parsed object is
                        // stored, not the rewritten text.
                        string modifiedResponseText = responseText.Replace("\"class\":", "\"type\":");
                        response = JsonUtility.FromJson<GetAxieListResponse>(modifiedResponseText);
                        instance.getAxieBriefListResponse = response;
                        success = true;
                    }
                    catch (Exception e)
                    {
                        response = new GetAxieListResponse();
                        response.resultCode = "1";
                        response.resultMessage = "Exception [" + e.Message + "]";
                        instance.getAxieBriefListResponse = response;
                    }
                    // Session expiry is handled as in the detail call: success is cleared, the
                    // session is refreshed, and the request is retried while attempts remain.
                    if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                    {
                        success = false;
                        yield return RefreshSessionIfExpired();
                    }
                    break;
            }
        } while (!success && tryCount < MAX_RETRY);
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Same forwarding pattern as the other entry points: the coroutine is started on the shared
    /// instance.
    /// </summary>
    public static void GetEnlistedAxieList(string accountWalletId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetEnlistedAxieList(accountWalletId, callbackAction);
    }

    public void StartCoroutineCallGetEnlistedAxieList(string accountWalletId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetEnlistedAxieList(accountWalletId, callbackAction));
    }
}
