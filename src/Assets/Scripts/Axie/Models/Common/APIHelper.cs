/*
 * Partial APIHelper members that call game-service endpoints with HTTP GET from Unity coroutines.
 * Each call stores a parsed response model on the shared instance and then invokes an optional
 * callback. The public static entry points forward to instance methods that start a coroutine, so
 * results land in instance fields such as getAxieListResponse instead of being returned. Every
 * coroutine runs the same bounded retry loop: build the URL, set headers, log, send, then turn the
 * transport result or the parsed JSON into a response model whose resultCode is "1" on local
 * failure. A session-expired result code triggers RefreshSessionIfExpired before the next attempt,
 * and the callback fires once, after the loop, whatever the outcome. The collect-all call keeps a
 * count of running requests, and the progression-quest call yields to
 * WaitForCollectAllGymEarningToFinish before each attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text; //UTF-8
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

public partial class APIHelper : MonoBehaviour
{
	#region API to Get Enlisted Axie List

	/// <summary>
	/// Fetches the wallet's enlisted axies with starter=false and stores the outcome in
	/// getEnlistedAxieListResponse. The callback takes no arguments, so callers read that field
	/// after it runs. The field holds the model from the last attempt, which may be a locally built
	/// failure with resultCode "1".
	/// </summary>
	IEnumerator CallGetEnlistedAxieList(string accountWalletId, UnityAction callbackAction)
    {
		// tryCount counts attempts including the first. success stays false for transport errors,
		// parse exceptions and a session-expired code, and those are the cases that lead to
		// another attempt while tryCount is below MAX_RETRY. For example, if MAX_RETRY is 3, there
		// are at most three requests and two delays.
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            // The delay runs only before retries, so the first request goes out at once.
            // WaitForSecondsRealtime uses unscaled time, so a paused or slowed Time.timeScale does
            // not stretch the wait.
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The URL is rebuilt on every attempt, and accountWalletId is appended as given,
            // without escaping.
            string url = GetBaseGameServicesUrl() + GET_AXIE_LIST_SERVICE_NAME + "?accountWalletId=" + accountWalletId + "&onlyEnlisted=true" + "&starter=false";

            // The using block disposes each request when its attempt ends, so a retry always sends
            // a fresh UnityWebRequest.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                // Headers and logging are applied on every attempt, before SendWebRequest, because
                // a UnityWebRequest's headers cannot be changed once it has been sent.
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                GetAxieListResponse responseModel = null;
                // Each error branch builds a model with resultCode "1" and leaves success false,
                // so the loop retries those cases until MAX_RETRY is reached.
                switch (webRequest.result)
                {
                    // ConnectionError stores no error text. The two branches below append
                    // webRequest.error in brackets.
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new GetAxieListResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.getEnlistedAxieListResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new GetAxieListResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getEnlistedAxieListResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new GetAxieListResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getEnlistedAxieListResponse = responseModel;
                        break;
                    // Success means both the transfer and the HTTP status succeeded. The body's
                    // own resultCode can still report a server-side error, and any such code other
                    // than session-expired is stored as final with success true.
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            // ReadResponseHeaders runs inside the try, so an exception it raises
                            // is reported the same way as a JSON parse failure.
                            ReadResponseHeaders(webRequest);
                            // Every occurrence of the text "class": is rewritten to "type": before
                            // parsing, so that key binds to a field named type in the model.
                            // JsonUtility ignores keys that have no matching field. The
                            // replacement is textual, so it would also change a string value that
                            // contains that exact sequence.
                            responseModel = JsonUtility.FromJson<GetAxieListResponse>(responseText.Replace("\"class\":", "\"type\":"));
                            instance.getEnlistedAxieListResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            // The exception message is kept in resultMessage so the caller can see
                            // why parsing failed. success stays false, so this counts as a
                            // retryable attempt.
                            responseModel = new GetAxieListResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.getEnlistedAxieListResponse = responseModel;
                        }
                        // A session-expired code overrides the earlier success = true. The session
                        // is refreshed and, if attempts remain, the same request is sent again
                        // after the delay. The null check keeps Equals from throwing when
                        // resultCode is absent.
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            // Yielding the refresh coroutine makes this loop wait until the
                            // refresh finishes before the next attempt starts.
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		// The callback runs once, after all attempts, whether or not the last one succeeded. A
		// null callback is allowed.
		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion
	
	#region API to Get Axie List

	/// <summary>
	/// Static entry point. It routes through the shared instance so the coroutine runs on that
	/// MonoBehaviour and its result lands in instance.getAxieListResponse.
	/// </summary>
	public static void GetAxieListService (string accountWalletId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallGetAxieListService (accountWalletId,callbackAction);
	}
	/// <summary>
	/// StartCoroutine is called on this component with instance's iterator. Unity ties a
	/// coroutine's lifetime to the component that started it, so disabling or destroying this
	/// object stops the request loop.
	/// </summary>
	public void StartCoroutineCallGetAxieListService (string accountWalletId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallGetAxieListService(accountWalletId,callbackAction));
	}
	
	/// <summary>
	/// Same flow as the enlisted-list call, but with starter=true. The result is stored in
	/// getAxieListResponse, and the rewritten JSON text is also kept in axieResponseString.
	/// </summary>
	IEnumerator CallGetAxieListService(string accountWalletId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Differs from the enlisted-list URL only in starter=true.
            string url = GetBaseGameServicesUrl() + GET_AXIE_LIST_SERVICE_NAME + "?accountWalletId=" + accountWalletId + "&onlyEnlisted=true" + "&starter=true";

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                GetAxieListResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new GetAxieListResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.getAxieListResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new GetAxieListResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getAxieListResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new GetAxieListResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getAxieListResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
							// The rewritten text is both parsed and saved. It is assigned to
							// axieResponseString only after FromJson returns, so if parsing
							// throws, axieResponseString keeps its value from an earlier call.
							var serializedStr = responseText.Replace("\"class\":", "\"type\":");
                            responseModel = JsonUtility.FromJson<GetAxieListResponse>(serializedStr);
							instance.axieResponseString = serializedStr;
                            instance.getAxieListResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new GetAxieListResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.getAxieListResponse = responseModel;
                        }
                        // Only the session-expired code forces a retry here. Other server codes
                        // are accepted as final.
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion

	#region API to Get Gym Owner Sessions

	/// <summary>
	/// Requests the gym-owner sessions for a wallet. The result is read from
	/// instance.getGymOwnerSessionsResponse once the callback runs.
	/// </summary>
	public static void GetGymOwnerSessionsService(string accountWalletId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallGetGymOwnerSessionsService (accountWalletId,callbackAction);
	}
	public void StartCoroutineCallGetGymOwnerSessionsService (string accountWalletId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallGetGymOwnerSessionsService(accountWalletId,callbackAction));
	}
	
	/// <summary>
	/// Follows the shared retry loop. Unlike the axie-list calls, the body is parsed without the
	/// "class" key rename.
	/// </summary>
	IEnumerator CallGetGymOwnerSessionsService(string accountWalletId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Here the wallet id is sent under the id parameter, not accountWalletId.
            string url = GetBaseGameServicesUrl() + GET_GYM_OWNER_SESSIONS_SERVICE_NAME + "?id=" + accountWalletId;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                GetGymOwnerSessionsResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new GetGymOwnerSessionsResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.getGymOwnerSessionsResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new GetGymOwnerSessionsResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getGymOwnerSessionsResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new GetGymOwnerSessionsResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getGymOwnerSessionsResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // Parsed as is; no key rewrite is applied for this response type.
                            responseModel = JsonUtility.FromJson<GetGymOwnerSessionsResponse>(responseText);
                            instance.getGymOwnerSessionsResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new GetGymOwnerSessionsResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.getGymOwnerSessionsResponse = responseModel;
                        }
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion

	#region API to Abandon Gym

	/// <summary>
	/// Abandons a gym owner session. It reuses the CollectGymEarningResponse model and stores it in
	/// abandonGymResponse.
	/// </summary>
	public static void AbandonGym(string accountWalletId, string gymOwnerSessionId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallAbandonGym (accountWalletId, gymOwnerSessionId, callbackAction);
	}
	public void StartCoroutineCallAbandonGym (string accountWalletId, string gymOwnerSessionId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallAbandonGym(accountWalletId, gymOwnerSessionId, callbackAction));
	}
	
	/// <summary>
	/// Same GET retry loop as the other calls. A transport or parse failure sends the same abandon
	/// request again on the next attempt, up to MAX_RETRY times.
	/// </summary>
	IEnumerator CallAbandonGym(string accountWalletId, string gymOwnerSessionId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // gymOwnerSessionId goes in id and the wallet in accountWalletId; neither is escaped.
            string url = GetBaseGameServicesUrl() + ABANDON_GYM_SERVICE_NAME + "?id=" + gymOwnerSessionId + "&accountWalletId=" + accountWalletId;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                // The model type is shared with the collect calls, so callers read
                // abandonGymResponse with the same fields.
                CollectGymEarningResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.abandonGymResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.abandonGymResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.abandonGymResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            responseModel = JsonUtility.FromJson<CollectGymEarningResponse>(responseText);
                            instance.abandonGymResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new CollectGymEarningResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.abandonGymResponse = responseModel;
                        }
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion

	#region API to Collect Gym Earning

	/// <summary>
	/// Collects earnings for a single gym owner session into collectGymEarningResponse.
	/// </summary>
	public static void CollectGymEarning(string accountWalletId, string gymOwnerSessionId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallCollectGymEarning (accountWalletId, gymOwnerSessionId, callbackAction);
	}
	public void StartCoroutineCallCollectGymEarning (string accountWalletId, string gymOwnerSessionId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallCollectGymEarning(accountWalletId, gymOwnerSessionId, callbackAction));
	}
	
	/// <summary>
	/// Same loop and query parameters as AbandonGym. Only the service name and the target field
	/// differ.
	/// </summary>
	IEnumerator CallCollectGymEarning(string accountWalletId, string gymOwnerSessionId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            string url = GetBaseGameServicesUrl() + COLLECT_GYM_EARNING_SERVICE_NAME + "?id=" + gymOwnerSessionId + "&accountWalletId=" + accountWalletId;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                CollectGymEarningResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.collectGymEarningResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.collectGymEarningResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.collectGymEarningResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // The collect response model is parsed without any key rewrite.
                            responseModel = JsonUtility.FromJson<CollectGymEarningResponse>(responseText);
                            instance.collectGymEarningResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new CollectGymEarningResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.collectGymEarningResponse = responseModel;
                        }
                        // Here too, only the session-expired code triggers a refresh and retry.
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion

	#region API to Collect All Gym Earning

	/// <summary>
	/// Collects earnings across all of the wallet's gym sessions. What sets this call apart is its
	/// count of in-flight requests.
	/// </summary>
	public static void CollectAllGymEarning(string accountWalletId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallCollectAllGymEarning (accountWalletId, callbackAction);
	}
	/// <summary>
	/// The counter goes up before the coroutine starts, so it already counts this request in the
	/// same frame, and CallCollectAllGymEarning lowers it when its loop ends. For example, two
	/// calls in a row take it from 0 to 2, and each finished coroutine brings it down by one.
	/// </summary>
	public void StartCoroutineCallCollectAllGymEarning (string accountWalletId, UnityAction callbackAction)
	{
		collectAllGymEarningRequestCount++;
		StartCoroutine (instance.CallCollectAllGymEarning(accountWalletId, callbackAction));
	}
	
	/// <summary>
	/// Unlike most of these calls, a concurrent-session code also forces another attempt. There is
	/// no session refresh in that case, so the loop just waits the retry delay and resends.
	/// </summary>
	IEnumerator CallCollectAllGymEarning(string accountWalletId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            string url = GetBaseGameServicesUrl() + COLLECT_ALL_GYM_EARNING_SERVICE_NAME + "?accountWalletId=" + accountWalletId;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                CollectGymEarningResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.collectAllGymEarningResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.collectAllGymEarningResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new CollectGymEarningResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.collectAllGymEarningResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            responseModel = JsonUtility.FromJson<CollectGymEarningResponse>(responseText);
                            instance.collectAllGymEarningResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new CollectGymEarningResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.collectAllGymEarningResponse = responseModel;
                        }
                        // Session expiry is checked first, so a code that counts as
                        // session-expired refreshes before retrying. The concurrent-session test
                        // is reached only otherwise.
                        if(responseModel != null && IsSessionExpiredResponse(responseModel.resultCode))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        else if(responseModel != null && IsConcurrentSessionResponse(responseModel.resultCode))
						{
                            // Retry without refresh. The next attempt starts after
                            // API_RETRY_DELAY_SECONDS and rebuilds the request from scratch.
                            success = false;
						}
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);
		// The decrement happens once every attempt is done, success or not, and before the
		// callback. Code run from the callback therefore already sees this request gone. Math.Max
		// clamps the count at zero, so it never goes negative even if it was already 0.
		collectAllGymEarningRequestCount = Math.Max(0, collectAllGymEarningRequestCount - 1);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion

	#region API to Receive Blessing

	/// <summary>
	/// Requests the wallet's blessing. The result is stored in receiveBlessingResponse.
	/// </summary>
	public static void ReceiveBlessing(string accountWalletId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallReceiveBlessing (accountWalletId, callbackAction);
	}
	public void StartCoroutineCallReceiveBlessing (string accountWalletId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallReceiveBlessing(accountWalletId, callbackAction));
	}
	
	/// <summary>
	/// Standard retry loop, with the wallet id sent as id.
	/// </summary>
	IEnumerator CallReceiveBlessing(string accountWalletId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            string url = GetBaseGameServicesUrl() + RECEIVE_BLESSING_SERVICE_NAME + "?id=" + accountWalletId;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                ReceiveBlessingResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new ReceiveBlessingResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.receiveBlessingResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new ReceiveBlessingResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.receiveBlessingResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new ReceiveBlessingResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.receiveBlessingResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            responseModel = JsonUtility.FromJson<ReceiveBlessingResponse>(responseText);
                            instance.receiveBlessingResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new ReceiveBlessingResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.receiveBlessingResponse = responseModel;
                        }
                        // Once a body has been parsed, only session expiry causes a retry.
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion
	#region API to Use Item

	/// <summary>
	/// Uses a quantity of one account item for the wallet. The result is stored in useItemResponse.
	/// </summary>
	public static void UseItem(string accountWalletId, string accountItemId, int quantity, UnityAction callbackAction)
	{
		instance.StartCoroutineCallUseItem (accountWalletId, accountItemId, quantity, callbackAction);
	}
	public void StartCoroutineCallUseItem (string accountWalletId, string accountItemId, int quantity, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallUseItem(accountWalletId, accountItemId, quantity, callbackAction));
	}
	
	/// <summary>
	/// Same loop, except the item id, wallet and quantity all go into the query string.
	/// </summary>
	IEnumerator CallUseItem(string accountWalletId, string accountItemId, int quantity, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            // accountItemId goes in id, and quantity is appended as a decimal number; for example,
            // 3 gives &quantity=3.
            string url = GetBaseGameServicesUrl() + USE_ITEM_SERVICE_NAME + "?id=" + accountItemId + "&accountWalletId=" + accountWalletId + "&quantity=" + quantity;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                // GenericItemResponse is shared with ClaimQuest, but each call writes its own
                // field.
                GenericItemResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new GenericItemResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.useItemResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new GenericItemResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.useItemResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new GenericItemResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.useItemResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            responseModel = JsonUtility.FromJson<GenericItemResponse>(responseText);
                            instance.useItemResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new GenericItemResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.useItemResponse = responseModel;
                        }
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion
	#region API to Claim Quest

	/// <summary>
	/// Claims a quest for the wallet. The result is stored in claimQuestResponse.
	/// </summary>
	public static void ClaimQuest(string accountWalletId, string questBaseId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallClaimQuest (accountWalletId, questBaseId, callbackAction);
	}
	public void StartCoroutineCallClaimQuest (string accountWalletId, string questBaseId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallClaimQuest(accountWalletId, questBaseId, callbackAction));
	}
	
	/// <summary>
	/// Same loop, with the wallet id sent as id and the quest as questBaseId.
	/// </summary>
	IEnumerator CallClaimQuest(string accountWalletId, string questBaseId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            string url = GetBaseGameServicesUrl() + CLAIM_QUEST_SERVICE_NAME + "?id=" + accountWalletId + "&questBaseId=" + questBaseId;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                GenericItemResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new GenericItemResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.claimQuestResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new GenericItemResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.claimQuestResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new GenericItemResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.claimQuestResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            responseModel = JsonUtility.FromJson<GenericItemResponse>(responseText);
                            instance.claimQuestResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new GenericItemResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.claimQuestResponse = responseModel;
                        }
                        // As in the other single-purpose calls, only session expiry causes a retry
                        // after a parsed body.
                        if(responseModel != null && responseModel.resultCode != null && responseModel.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion
	#region API to Get Progression Quests

	/// <summary>
	/// Fetches progression quests for a campaign. It takes only a campaign id, and the result is
	/// stored in progressionQuestsResponse.
	/// </summary>
	public static void GetProgressionQuests(string campaignId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallGetProgressionQuests(campaignId,callbackAction);
	}
	public void StartCoroutineCallGetProgressionQuests (string campaignId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallGetProgressionQuests(campaignId,callbackAction));
	}
	
	/// <summary>
	/// Differs from the other loops in two ways. Each attempt first waits on
	/// WaitForCollectAllGymEarningToFinish, and a concurrent-session code forces a retry, as in the
	/// collect-all call.
	/// </summary>
	IEnumerator CallGetProgressionQuests(string campaignId, UnityAction callbackAction)
    {
		var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if(tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Runs on every attempt, after any retry delay and before the request is built, so
            // each quest request is sent only after this coroutine completes.
            yield return WaitForCollectAllGymEarningToFinish();
			
			// campaignId is the only parameter among these calls passed through
			// UnityWebRequest.EscapeURL, so spaces or & in it stay inside the value instead of
			// splitting the query.
			string url = GetBaseGameServicesUrl() + GET_PROGRESSION_QUESTS_SERVICE_NAME + "?campaignId=" + UnityWebRequest.EscapeURL(campaignId);

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                ProgressionQuestsResponse responseModel = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        responseModel = new ProgressionQuestsResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ConnectionError";
                        instance.progressionQuestsResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        responseModel = new ProgressionQuestsResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.progressionQuestsResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        responseModel = new ProgressionQuestsResponse();
                        responseModel.resultCode = "1";
                        responseModel.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.progressionQuestsResponse = responseModel;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            responseModel = JsonUtility.FromJson<ProgressionQuestsResponse>(responseText);
                            instance.progressionQuestsResponse = responseModel;
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            responseModel = new ProgressionQuestsResponse();
                            responseModel.resultCode = "1";
                            responseModel.resultMessage = "Exception [" + exc.Message + "]";
                            instance.progressionQuestsResponse = responseModel;
                        }
                        // Session expiry refreshes and retries, a concurrent-session code retries
                        // without a refresh, and any other code ends the loop.
                        if(responseModel != null && IsSessionExpiredResponse(responseModel.resultCode))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        else if(responseModel != null && IsConcurrentSessionResponse(responseModel.resultCode))
						{
                            success = false;
						}
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

		if (callbackAction!=null) 
		{
			callbackAction();
		}
    }
	#endregion
	#region API to Get Progression Status

	/// <summary>
	/// Starts the progression-status request for a wallet and campaign through the shared instance,
	/// like the other static entry points.
	/// </summary>
	public static void GetProgressionStatus(string accountWalletId, string campaignId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallGetProgressionStatus(accountWalletId, campaignId, callbackAction);
	}
	/// <summary>
	/// Runs CallGetProgressionStatus as a coroutine on this component, passing both ids and the
	/// callback through unchanged.
	/// </summary>
	public void StartCoroutineCallGetProgressionStatus (string accountWalletId, string campaignId, UnityAction callbackAction)
	{
		StartCoroutine (instance.CallGetProgressionStatus(accountWalletId,campaignId,callbackAction));
	}
	#endregion
}
