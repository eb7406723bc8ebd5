/*
 * Sends game-services HTTP calls as Unity coroutines: explore sessions, account wallets and items,
 * dojo challenges and masters, scroll merging, crafting, and marketplace listing. Each call has a
 * static entry point that forwards to a StartCoroutine method; for POST calls that method turns
 * the request object into JSON once, then starts a Call coroutine that builds the URL, sets
 * headers, logs, sends and sorts the result. Every outcome, success or failure, is written to a
 * per-call field on instance before the caller's callback runs, so callers read that field instead
 * of receiving a value. Failed attempts are retried after a real-time delay until MAX_RETRY
 * attempts have run, and a session-expired result code makes the coroutine wait on
 * RefreshSessionIfExpired before the next attempt. Client and formula settings lists are handed on
 * to the session and formula helpers.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

public partial class APIHelper : MonoBehaviour
{
    /// <summary>
    /// Fetches the explore sessions for one account wallet, leaves the outcome in
    /// instance.getExploreSessionsResponse, then runs callbackAction whether or not any attempt
    /// succeeded.
    /// </summary>
    IEnumerator CallGetExploreSessions(UnityAction callbackAction, String accountWalletId)
    {
        // tryCount counts attempts including the first. success stays false until a Success result
        // parses without throwing. The loop repeats while success is false and tryCount is below
        // MAX_RETRY, so with a limit of 3, attempt 1 runs at once and attempts 2 and 3 each wait
        // first.
        int tryCount = 0;
        bool success = false;
        do
        {
            tryCount++;
            // The delay only comes before retries. WaitForSecondsRealtime ignores Time.timeScale,
            // so a paused or slowed game does not stretch the wait.
            if (tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            // The using block disposes the request at the end of every attempt, so each retry
            // builds a fresh UnityWebRequest; Unity does not allow one request object to be sent
            // twice.
            using (UnityWebRequest webRequest = UnityWebRequest.Get((GetBaseGameServicesUrl() + GET_EXPLORE_SESSIONS_SERVICE_NAME + "?accountWalletId=" + accountWalletId)))
            {
                // Headers must be applied before SendWebRequest, because a UnityWebRequest rejects
                // header changes once it has been sent.
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);
                // Yielding the send operation suspends the coroutine until the request completes,
                // so webRequest.result is final when the switch reads it.
                yield return webRequest.SendWebRequest();
                GetExploreSessionsResponse response = null;
                // Each of the three failure results builds a new response with resultCode "1" and
                // a message naming the result kind. success stays false, so the loop retries.
                switch (webRequest.result)
                {
                    // A connection failure records only the fixed text ConnectionError;
                    // webRequest.error is not appended here, unlike the two cases below.
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GetExploreSessionsResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.getExploreSessionsResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GetExploreSessionsResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getExploreSessionsResponse = response;
                        break;
                    // ProtocolError is what Unity reports for an HTTP error status, so a server
                    // rejection is retried on the same schedule as a network failure.
                    case UnityWebRequest.Result.ProtocolError:
                        response = new GetExploreSessionsResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getExploreSessionsResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            // Response headers are read only on the Success path, after the body
                            // text is taken. An exception from reading or parsing is caught below
                            // and becomes a resultCode "1" response.
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // JsonUtility.FromJson throws on malformed JSON, which the catch turns
                            // into an error response. Fields missing from the body keep their
                            // default values.
                            response = JsonUtility.FromJson<GetExploreSessionsResponse>(text);
                            instance.getExploreSessionsResponse = response;
                            // success is set only after the response is stored, so an exception on
                            // any earlier line leaves it false and the attempt counts as failed.
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            response = new GetExploreSessionsResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + ex.Message + "]";
                            instance.getExploreSessionsResponse = response;
                        }

                        // The expiry check sits outside the try because C# forbids yield return
                        // inside a try block that has a catch clause. On a match with
                        // SESSION_EXPIRED_RESULT_CODE, the parsed response stays stored but
                        // success is cleared, so the loop makes another attempt if tryCount still
                        // allows one.
                        if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            // Yielding on the refresh makes this coroutine wait for it to finish
                            // before the next attempt's delay and request.
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);
        // The callback runs exactly once after the loop, whether the last attempt succeeded,
        // failed, or ran out of retries on an expired session. Callers tell these apart only by
        // the stored resultCode.
        if(callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point that forwards to the component, so callers need no reference to it.
    /// </summary>
    public static void ListSettings(UnityAction callbackAction)
    {
        instance.StartCoroutineListSettings(callbackAction);
    }

    public void StartCoroutineListSettings(UnityAction callbackAction)
    {
        // StartCoroutine is called on this component, so the coroutine is bound to this object's
        // lifetime and stops if its GameObject is deactivated or destroyed.
        StartCoroutine(instance.CallListSettings(callbackAction));
    }

    /// <summary>
    /// Copies three client settings into AxieSessionHelper. Each setter is called only when
    /// GetStringValue returns non-null. If a key is missing from the list, its setter is skipped
    /// rather than given null.
    /// </summary>
    public void StoreClientSettings(SettingList clientSettings)
    {
        string tracker = clientSettings.GetStringValue(ClientSettingConstants.TRACKER);
        if(tracker != null)
        {
            AxieSessionHelper.SetTracker(tracker);
        }
        string ssoClient = clientSettings.GetStringValue(ClientSettingConstants.SSO_CLIENT);
        if (ssoClient != null)
        {
            AxieSessionHelper.SetSSOClient(ssoClient);
        }
        string authUrl = clientSettings.GetStringValue(ClientSettingConstants.AUTH_URL);
        if (authUrl != null)
        {
            AxieSessionHelper.SetAuthUrl(authUrl);
        }
    }
    /// <summary>
    /// The whole formula settings list is passed through unchanged to AxieFormulaHelper.SetFormula.
    /// </summary>
    public void StoreFormulaSettings(SettingList formulaSettings)
    {
        AxieFormulaHelper.SetFormula(formulaSettings);
    }

    /// <summary>
    /// Starts the full load, reporting progress through callbackProgress and finishing with
    /// callbackAction.
    /// </summary>
    public static void GetAll(UnityAction callbackAction, UnityAction<float> callbackProgress)
    {
        instance.StartCoroutineGetAll(callbackAction, callbackProgress);
    }
    public void StartCoroutineGetAll(UnityAction callbackAction, UnityAction<float> callbackProgress)
    {
        // LoadCoroutine takes the progress callback first and the completion callback second, the
        // reverse of this method's parameter order. Keep the swap if either signature changes.
        StartCoroutine(instance.LoadCoroutine(callbackProgress, callbackAction));
    }
   

    /// <summary>
    /// Shorter overload that never forces a refresh: it passes forceRefresh as false.
    /// </summary>
    public static void GetAccountWallet(string accountWalletId, bool full, UnityAction callbackAction, UnityAction<float> callbackProgress = null)
    {
        GetAccountWallet(accountWalletId, full, false, callbackAction, callbackProgress);
    }
    public static void GetAccountWallet(string accountWalletId, bool full, bool forceRefresh, UnityAction callbackAction, UnityAction<float> callbackProgress = null)
    {
        instance.StartCoroutineGetAccountWallet(accountWalletId, full, forceRefresh, callbackAction, callbackProgress);
    }
    /// <summary>
    /// Instance-level counterpart of the shorter overload, also passing forceRefresh as false.
    /// </summary>
    public void StartCoroutineGetAccountWallet(string accountWalletId, bool full, UnityAction callbackAction, UnityAction<float> callbackProgress)
    {
        StartCoroutineGetAccountWallet(accountWalletId, full, false, callbackAction, callbackProgress);
    }
    public void StartCoroutineGetAccountWallet(string accountWalletId, bool full, bool forceRefresh, UnityAction callbackAction, UnityAction<float> callbackProgress)
    {
        StartCoroutine(instance.CallGetAccountWallet(accountWalletId, full, forceRefresh, callbackAction, callbackProgress));
    }

    /// <summary>
    /// Loads one account wallet, full or basic, with a request timeout and optional download
    /// progress, and stores the outcome in instance.getAccountWalletResponseWrapper before calling
    /// callbackAction. A parsed body is wrapped: the wrapper carries its own resultCode and message
    /// next to the server response.
    /// </summary>
    IEnumerator CallGetAccountWallet(string accountWalletId, bool full, bool forceRefresh, UnityAction callbackAction, UnityAction<float> callbackProgress)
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
            // The URL is rebuilt on every attempt from GetBaseGameServicesUrl, not computed once
            // before the loop.
            string url = GetBaseGameServicesUrl();
            if (full)
            {
                url += GET_ACCOUNT_FULL_SERVICE_NAME;
            }
            else
            {
                url += GET_ACCOUNT_SERVICE_NAME;
            }
            // Example: full = true, forceRefresh = true and id "w1" give base +
            // GET_ACCOUNT_FULL_SERVICE_NAME + "?id=w1&force=true". With full = false, the same id
            // gives base + GET_ACCOUNT_SERVICE_NAME + "?id=w1".
            string fullUrl = url + "?id=" + accountWalletId;
            // forceRefresh has effect only on the full endpoint; the basic endpoint ignores it.
            if(full && forceRefresh)
            {
                fullUrl += "&force=true";
            }
            using (UnityWebRequest webRequest = UnityWebRequest.Get(fullUrl))
            {
                // This is the only request in this part of the class given an explicit timeout. A
                // timeout ends the request with a non-success result, which is retried like any
                // other failure.
                webRequest.timeout = API_REQUEST_TIMEOUT_SECONDS;
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);
                // The send is not yielded on directly. The loop below polls isDone so that
                // progress can be reported while the download runs.
                webRequest.SendWebRequest();
                while (!webRequest.isDone)
                {
                    // With a progress callback, webRequest.downloadProgress (0 to 1) is reported
                    // every frame. Without one, isDone is checked every 0.2 seconds of scaled
                    // time, unlike the real-time retry delay, so this wait follows Time.timeScale.
                    if (callbackProgress != null)
                    {
                        callbackProgress(webRequest.downloadProgress);
                        yield return null;
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                }
                // Failure cases fill a new wrapper with resultCode "1" and leave its response
                // null.
                GetAccountWalletResponseWrapper wrapper = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        wrapper = new GetAccountWalletResponseWrapper();
                        wrapper.resultCode = "1";
                        wrapper.resultMessage = "ConnectionError";
                        instance.getAccountWalletResponseWrapper = wrapper;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        wrapper = new GetAccountWalletResponseWrapper();
                        wrapper.resultCode = "1";
                        wrapper.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getAccountWalletResponseWrapper = wrapper;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        wrapper = new GetAccountWalletResponseWrapper();
                        wrapper.resultCode = "1";
                        wrapper.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getAccountWalletResponseWrapper = wrapper;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // A body that parses always gets "0" and "Success" on the wrapper,
                            // whatever resultCode the server response itself carries. The server's
                            // own code stays readable in wrapper.response.
                            GetAccountWalletResponse response = JsonUtility.FromJson<GetAccountWalletResponse>(text);
                            wrapper = new GetAccountWalletResponseWrapper();
                            wrapper.resultCode = "0";
                            wrapper.resultMessage = "Success";
                            wrapper.response = response;
                            instance.getAccountWalletResponseWrapper = wrapper;
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            wrapper = new GetAccountWalletResponseWrapper();
                            wrapper.resultCode = "1";
                            wrapper.resultMessage = "Exception [" + ex.Message + "]";
                            instance.getAccountWalletResponseWrapper = wrapper;
                        }

                        // The expiry check needs a parsed response and compares the wrapper's
                        // resultCode with SESSION_EXPIRED_RESULT_CODE. On a match, the attempt is
                        // treated as failed and the session refresh runs before another attempt.
                        if(wrapper != null && wrapper.response != null && wrapper.resultCode != null && wrapper.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);
        // The callback takes no arguments, so the wrapper stored on instance is the only record of
        // how the load ended.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }


    /// <summary>
    /// Entry point for fetching an account's items; the outcome lands in
    /// instance.getAccountItemsResponseWrapper.
    /// </summary>
    public static void GetAccountItems(string accountWalletId, UnityAction callbackAction)
    {
        instance.StartCoroutineGetAccountItems(accountWalletId, callbackAction);
    }
    public void StartCoroutineGetAccountItems(string accountWalletId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetAccountItems(accountWalletId, callbackAction));
    }

    /// <summary>
    /// Uses the same retry and error handling as the explore sessions call and wraps a parsed body
    /// like the wallet call, but sets no timeout and reports no progress.
    /// </summary>
    IEnumerator CallGetAccountItems(string accountWalletId, UnityAction callbackAction)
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
            // The wallet id is sent as the query parameter id, as in the wallet call, not as
            // accountWalletId as in the explore sessions call.
            using (UnityWebRequest webRequest = UnityWebRequest.Get((GetBaseGameServicesUrl() + GET_ACCOUNT_ITEMS_SERVICE_NAME + "?id=" + accountWalletId)))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetAccountItemsResponseWrapper wrapper = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        wrapper = new GetAccountItemsResponseWrapper();
                        wrapper.resultCode = "1";
                        wrapper.resultMessage = "ConnectionError";
                        instance.getAccountItemsResponseWrapper = wrapper;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        wrapper = new GetAccountItemsResponseWrapper();
                        wrapper.resultCode = "1";
                        wrapper.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getAccountItemsResponseWrapper = wrapper;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        wrapper = new GetAccountItemsResponseWrapper();
                        wrapper.resultCode = "1";
                        wrapper.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getAccountItemsResponseWrapper = wrapper;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            GetAccountItemsResponse response = JsonUtility.FromJson<GetAccountItemsResponse>(text);
                            wrapper = new GetAccountItemsResponseWrapper();
                            // "0" on the wrapper only means the HTTP call succeeded and the JSON
                            // parsed. Whether the server accepted the request is in
                            // wrapper.response.resultCode.
                            wrapper.resultCode = "0";
                            wrapper.resultMessage = "Success";
                            wrapper.response = response;
                            instance.getAccountItemsResponseWrapper = wrapper;
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            wrapper = new GetAccountItemsResponseWrapper();
                            wrapper.resultCode = "1";
                            wrapper.resultMessage = "Exception [" + ex.Message + "]";
                            instance.getAccountItemsResponseWrapper = wrapper;
                        }

                        // This check reads the server's resultCode inside wrapper.response. A
                        // session-expired answer delivered with a Success HTTP result therefore
                        // triggers a refresh and another attempt.
                        if (wrapper != null && wrapper.response != null && wrapper.response.resultCode != null && wrapper.response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        if (callbackAction != null)
        {
            callbackAction();
        }
    }



    /// <summary>
    /// If a transaction id is stored, it is attached to the request before serialization, modifying
    /// the caller's object in place. CallChallengeDojo stores the id the server returns, so each
    /// challenge carries the id from the one before.
    /// </summary>
    public static void ChallengeDojo(ChallengeDojoRequest request, UnityAction callbackAction)
    {
        if (StringUtil.IsNotBlank(AxieSessionHelper.GetTransactionId()))
        {
            request.data.transactionId = AxieSessionHelper.GetTransactionId();
        }
        instance.StartCoroutineChallengeDojo(request, callbackAction);
    }
    public void StartCoroutineChallengeDojo(ChallengeDojoRequest request, UnityAction callbackAction)
    {
        // The request is turned into JSON once, here. Every retry posts the same bytes, and later
        // changes to the request object do not reach attempts already scheduled.
        string payload = JsonUtility.ToJson(request);
        StartCoroutine(instance.CallChallengeDojo(payload, callbackAction));
    }

    /// <summary>
    /// Posts a dojo challenge and stores the outcome in instance.challengeDojoResponse, saving any
    /// transaction id the server returns.
    /// </summary>
    IEnumerator CallChallengeDojo(string payload, UnityAction callbackAction)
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
            // The UnityWebRequest constructor attaches no upload or download handler, so both are
            // set explicitly below before sending.
            using (UnityWebRequest webRequest = new UnityWebRequest((GetBaseGameServicesUrl() + CHALLENGE_DOJO_SERVICE_NAME), "POST")) {
                SetRequestHeaders(webRequest);
                // The UTF-8 bytes of the JSON payload form the raw request body, re-encoded on
                // each attempt from the same string.
                byte[] rawData = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(rawData);
                // DownloadHandlerBuffer holds the reply in memory, which is what lets
                // downloadHandler.text be read once the request completes.
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                ChallengeDojoResponse response = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new ChallengeDojoResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.challengeDojoResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new ChallengeDojoResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.challengeDojoResponse = response;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        response = new ChallengeDojoResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.challengeDojoResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // Every occurrence of the text "class": in the body becomes "type":
                            // before parsing, whether it appears as a key or inside a string
                            // value, so JsonUtility reads those values under the name type.
                            text = text.Replace("\"class\":", "\"type\":");
                            
                            response = JsonUtility.FromJson<ChallengeDojoResponse>(text);
                            instance.challengeDojoResponse = response;
                            success = true;
                            // A non-blank transaction id from the server replaces the stored one,
                            // and ChallengeDojo then attaches it to the next request.
                            if (StringUtil.IsNotBlank(response.data.transactionId))
                            {
                                AxieSessionHelper.SetTransactionId(response.data.transactionId);
                            }
                        }
                        catch (Exception ex)
                        {
                            response = new ChallengeDojoResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + ex.Message + "]";
                            instance.challengeDojoResponse = response;
                        }

                        // As in the other calls, a session-expired code keeps the parsed response
                        // stored but clears success, so the refresh runs and the challenge payload
                        // is posted again.
                        if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);
        if(callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Entry point for setting a dojo master. Unlike ChallengeDojo, it attaches no transaction id
    /// to the request.
    /// </summary>
    public static void SetDojoMaster(SetDojoMasterRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineSetDojoMaster(request, callbackAction);
    }
    public void StartCoroutineSetDojoMaster(SetDojoMasterRequest request, UnityAction callbackAction)
    {
        string payload = JsonUtility.ToJson(request);
        StartCoroutine(instance.CallSetDojoMaster(payload, callbackAction));
    }

    /// <summary>
    /// Posts the set-dojo-master request and leaves the outcome in instance.setDojoMasterResponse.
    /// The body is parsed as received, with no key rewriting.
    /// </summary>
    IEnumerator CallSetDojoMaster(string payload, UnityAction callbackAction)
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
            // The URL is base plus SET_DOJO_MASTER_SERVICE_NAME with no query string; all request
            // data travels in the JSON body.
            using (UnityWebRequest webRequest = new UnityWebRequest((GetBaseGameServicesUrl() + SET_DOJO_MASTER_SERVICE_NAME), "POST"))
            {
                SetRequestHeaders(webRequest);
                byte[] rawData = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(rawData);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                SetDojoMasterResponse response = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new SetDojoMasterResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        // Each attempt overwrites this field, so after the loop it holds only the
                        // outcome of the final attempt.
                        instance.setDojoMasterResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new SetDojoMasterResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.setDojoMasterResponse = response;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        response = new SetDojoMasterResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.setDojoMasterResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // Only the server's resultCode says whether the master was set; an
                            // HTTP Success marks the attempt done unless that code is the
                            // session-expired one.
                            response = JsonUtility.FromJson<SetDojoMasterResponse>(text);
                            instance.setDojoMasterResponse = response;
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            response = new SetDojoMasterResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + ex.Message + "]";
                            instance.setDojoMasterResponse = response;
                        }

                        if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// MergeScroll and CraftMeta share GenericItemBaseRequest and GenericItemResponse but store
    /// results in separate fields, so callers must read the field that matches the call they made.
    /// </summary>
    public static void MergeScroll(GenericItemBaseRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineMergeScroll(request, callbackAction);
    }
    public void StartCoroutineMergeScroll(GenericItemBaseRequest request, UnityAction callbackAction)
    {
        string payload = JsonUtility.ToJson(request);
        StartCoroutine(instance.CallMergeScroll(payload, callbackAction));
    }

    /// <summary>
    /// Posts the merge request and stores the outcome in instance.mergeScrollResponse, with the
    /// same retry, error and session-expiry handling as the other POST calls.
    /// </summary>
    IEnumerator CallMergeScroll(string payload, UnityAction callbackAction)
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
            using (UnityWebRequest webRequest = new UnityWebRequest((GetBaseGameServicesUrl() + MERGE_SCROLL_SERVICE_NAME), "POST"))
            {
                SetRequestHeaders(webRequest);
                byte[] rawData = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(rawData);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GenericItemResponse response = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        // A failed attempt replaces whatever an earlier attempt stored, so the
                        // field reflects the latest attempt.
                        instance.mergeScrollResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.mergeScrollResponse = response;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.mergeScrollResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            response = JsonUtility.FromJson<GenericItemResponse >(text);
                            instance.mergeScrollResponse = response;
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            response = new GenericItemResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + ex.Message + "]";
                            instance.mergeScrollResponse = response;
                        }

                        // A session-expired code clears success even though the body parsed, so
                        // the merge is posted again after the refresh if attempts remain.
                        if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);
        if (callbackAction != null)
        {
            callbackAction();
        }
    }



    /// <summary>
    /// Entry point for crafting; the payload shape is the same as for MergeScroll, but the endpoint
    /// and result field differ.
    /// </summary>
    public static void CraftMeta(GenericItemBaseRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCraftMeta(request, callbackAction);
    }
    public void StartCoroutineCraftMeta(GenericItemBaseRequest request, UnityAction callbackAction)
    {
        string payload = JsonUtility.ToJson(request);
        StartCoroutine(instance.CallCraftMeta(payload, callbackAction));
    }

    /// <summary>
    /// Posts the craft request and stores the outcome in instance.craftMetaResponse.
    /// </summary>
    IEnumerator CallCraftMeta(string payload, UnityAction callbackAction)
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
            // The endpoint is base plus CRAFT_META_SERVICE_NAME. The URL is rebuilt per attempt
            // while the payload stays fixed.
            using (UnityWebRequest webRequest = new UnityWebRequest((GetBaseGameServicesUrl() + CRAFT_META_SERVICE_NAME), "POST"))
            {
                SetRequestHeaders(webRequest);
                byte[] rawData = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(rawData);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GenericItemResponse response = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.craftMetaResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.craftMetaResponse = response;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.craftMetaResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // On a Success result, the parsed response is stored as returned,
                            // including any server-side failure code it carries.
                            response = JsonUtility.FromJson<GenericItemResponse >(text);
                            instance.craftMetaResponse = response;
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            response = new GenericItemResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + ex.Message + "]";
                            instance.craftMetaResponse = response;
                        }

                        if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);
        if (callbackAction != null)
        {
            callbackAction();
        }
    }



    /// <summary>
    /// Entry point for relisting a marketplace item; the outcome is stored as a
    /// GenericMarketplaceItemResponse in instance.relistItemResponse.
    /// </summary>
    public static void RelistItem(GenericMarketplaceItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineRelistItem(request, callbackAction);
    }
    public void StartCoroutineRelistItem(GenericMarketplaceItemRequest request, UnityAction callbackAction)
    {
        string payload = JsonUtility.ToJson(request);
        StartCoroutine(instance.CallRelistItem(payload, callbackAction));
    }

    /// <summary>
    /// Posts the relist request with the same retry schedule as the other POST calls and runs
    /// callbackAction once after the final attempt.
    /// </summary>
    IEnumerator CallRelistItem(string payload, UnityAction callbackAction)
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
            using (UnityWebRequest webRequest = new UnityWebRequest((GetBaseGameServicesUrl() + RELIST_ITEM_SERVICE_NAME), "POST"))
            {
                SetRequestHeaders(webRequest);
                byte[] rawData = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(rawData);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GenericMarketplaceItemResponse response = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericMarketplaceItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.relistItemResponse = response;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericMarketplaceItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.relistItemResponse = response;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericMarketplaceItemResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.relistItemResponse = response;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string text = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // The whole parsed body replaces the field; no wrapper is added, so
                            // resultCode here is the server's own.
                            response = JsonUtility.FromJson<GenericMarketplaceItemResponse>(text);
                            instance.relistItemResponse = response;
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            response = new GenericMarketplaceItemResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + ex.Message + "]";
                            instance.relistItemResponse = response;
                        }

                        // Only the session-expired code overrides a parsed success and forces the
                        // refresh and another attempt.
                        if (response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Entry point for listing a marketplace item from a ListItemRequest.
    /// </summary>
    public static void ListItem(ListItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineListItem(request, callbackAction);
    }
    public void StartCoroutineListItem(ListItemRequest request, UnityAction callbackAction)
    {
        // The request is turned into JSON once before the coroutine starts, so CallListItem
        // receives only the finished payload string.
        string payload = JsonUtility.ToJson(request);
        StartCoroutine(instance.CallListItem(payload, callbackAction));
    }
    
}
