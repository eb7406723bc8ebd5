/*
 * Wraps game-service HTTP endpoints as Unity coroutines for progression quests, weekly freebies,
 * mail, quest claims, and item upgrades, enchants and resets. Most operations follow one path: a
 * static entry forwards to an instance wrapper that calls StartCoroutine, which runs a private
 * retry loop. That loop sends the request, turns every outcome into a response object and stores
 * it in a per-operation field on the shared instance. Callers get no return value; the callback
 * fires once after the loop ends, and they read that field. Synthetic failures carry resultCode
 * "1", and a parsed reply ends the loop unless its code is treated as a session problem.
 */
using SkyMavis.AxieMixer;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Text;

public partial class APIHelper : MonoBehaviour
{
    /// <summary>
    /// Fetches progression quest status for a wallet and campaign into
    /// instance.progressionQuestStatusResponse. Unlike most calls below, each attempt first waits
    /// on WaitForCollectAllGymEarningToFinish, and both query values are escaped.
    /// </summary>
    IEnumerator CallGetProgressionStatus(string accountWalletId, string campaignId, UnityAction callbackAction)
    {
        // tryCount counts attempts started. success is set only when a transfer reported as
        // Success also parses without throwing, and the loop condition reads both values.
        int tryCount = 0;
        bool success = false;

        do
        {
            // The pre-increment makes the first attempt run at once, and each later attempt waits
            // API_RETRY_DELAY_SECONDS of real time, which Time.timeScale does not affect. With a
            // limit of 3: attempt 1 runs immediately and attempts 2 and 3 each wait. After attempt
            // 3, tryCount 3 is not below 3, so the loop stops.
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // This runs on every attempt, not only the first, so a retry also waits for this step
            // before building its request.
            yield return WaitForCollectAllGymEarningToFinish();// Waits until gym earnings is collected

            // EscapeURL on both values keeps characters such as spaces or & inside an id from
            // splitting the query string.
            string url = GetBaseGameServicesUrl() + GET_PROGRESSION_STATUS_SERVICE_NAME + "?accountWalletId=" + UnityWebRequest.EscapeURL(accountWalletId) + "&campaignId=" + UnityWebRequest.EscapeURL(campaignId);
            // The using block disposes the request at the end of each attempt, so every retry
            // builds and sends a fresh request.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                // Headers have to be in place before SendWebRequest, because a UnityWebRequest
                // cannot be modified once it has been sent.
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // Suspends the coroutine until the transfer completes; webRequest.result then
                // holds one of the outcomes handled below.
                yield return webRequest.SendWebRequest();

                // Each branch assigns a response and stores it before the loop decides whether to
                // retry, so the shared field always reflects the most recent attempt, including
                // one that is about to be retried.
                ProgressionQuestStatusResponse returnResponse = null;
                switch (webRequest.result)
                {
                    // A transport failure produces a synthetic response with code "1". success
                    // stays false, so the loop tries again while attempts remain.
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new ProgressionQuestStatusResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.progressionQuestStatusResponse = returnResponse;
                        break;
                    // A failure while processing received data is reported the same way, with
                    // webRequest.error kept in brackets so the cause survives into resultMessage.
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new ProgressionQuestStatusResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.progressionQuestStatusResponse = returnResponse;
                        break;
                    // HTTP error statuses land here. The body is not parsed, so any server-side
                    // resultCode in it is lost, and the call is retried.
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new ProgressionQuestStatusResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.progressionQuestStatusResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            // Reads the body, then the headers, then parses. If any of the three
                            // throws, the catch replaces the response, so success is set only when
                            // all three complete.
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // JsonUtility fills only the fields declared on
                            // ProgressionQuestStatusResponse, ignores unknown keys, and throws on
                            // malformed JSON, which the catch below turns into a failure response.
                            returnResponse = JsonUtility.FromJson<ProgressionQuestStatusResponse>(jsonResult);
                            instance.progressionQuestStatusResponse = returnResponse;
                            // Here success means the transport and parsing worked, not that the
                            // server's resultCode reports success; the session checks after the
                            // try can still clear it.
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // A parse failure is stored with code "1" and the exception message.
                            // success stays false, so the request is sent again.
                            returnResponse = new ProgressionQuestStatusResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.progressionQuestStatusResponse = returnResponse;
                        }

                        // Session handling runs only in the Success case, so it depends on a
                        // parsed server code and never on transport errors. The null check covers
                        // deserialization that yields no object.
                        if (returnResponse != null && IsSessionExpiredResponse(returnResponse.resultCode))
                        {
                            // Clearing success forces another attempt. RefreshSessionIfExpired is
                            // awaited first, so the retry is sent after it finishes; that retry
                            // still counts against MAX_RETRY and still gets the delay.
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        else if (returnResponse != null && IsConcurrentSessionResponse(returnResponse.resultCode))
                        {
                            // A concurrent-session code also clears success, so the loop sends
                            // further attempts, without the refresh step, until tryCount reaches
                            // MAX_RETRY.
                            success = false;
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // Invoked exactly once after the loop, whether the last attempt succeeded or not; callers
        // must check the stored response's resultCode to tell which.
        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// Static entry for the weekly freebie eligibility check. It forwards through instance so the
    /// coroutine runs on a MonoBehaviour.
    /// </summary>
    public static void GetEligibleFreebies(string sid, UnityAction callbackAction)
    {
        instance.StartCoroutineCallGetEligibleFreebies(sid, callbackAction);
    }

    /// <summary>
    /// The coroutine lives on this component. If its GameObject is deactivated or destroyed before
    /// the loop ends, the coroutine stops and the callback never fires.
    /// </summary>
    public void StartCoroutineCallGetEligibleFreebies(string sid, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallGetEligibleFreebies(sid, callbackAction));
    }

    /// <summary>
    /// Checks freebie eligibility for a session id and stores the result in
    /// instance.weeklyFreebieEligibilityResponse. Unlike the other calls here, a parsed reply with
    /// blank fields is normalized into a success before it is stored.
    /// </summary>
    IEnumerator CallGetEligibleFreebies(string sid, UnityAction callbackAction)
    {
        // A null or empty sid short-circuits: no request is sent and nothing is retried. The
        // failure response is stored and the callback fired before yield break, so callers see the
        // same contract as a failed call.
        if (string.IsNullOrEmpty(sid))
        {
            WeeklyFreebieEligibilityResponse missingSidResponse = new WeeklyFreebieEligibilityResponse();
            missingSidResponse.resultCode = "1";
            missingSidResponse.resultMessage = "Missing session id";
            instance.weeklyFreebieEligibilityResponse = missingSidResponse;

            if (callbackAction != null)
                callbackAction();

            yield break;
        }

        // From here on the retry loop matches the progression status call, including the
        // gym-earning wait on each attempt.
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            yield return WaitForCollectAllGymEarningToFinish();

            // sid is escaped, while source=game is a fixed query value added to every attempt.
            string url = GetBaseGameServicesUrl() + GET_ELIGIBLE_FREEBIES_SERVICE_NAME + "?sid=" + UnityWebRequest.EscapeURL(sid) + "&source=game";
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                // The coroutine is suspended here, so other code can change shared instance fields
                // before this call resumes.
                yield return webRequest.SendWebRequest();

                WeeklyFreebieEligibilityResponse returnResponse = null;
                // The three error cases below mirror the status call: synthetic code "1", stored
                // at once, success left false so the loop retries.
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new WeeklyFreebieEligibilityResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.weeklyFreebieEligibilityResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new WeeklyFreebieEligibilityResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.weeklyFreebieEligibilityResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new WeeklyFreebieEligibilityResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.weeklyFreebieEligibilityResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            // The headers are read only on success, after the body text is taken
                            // and before parsing.
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            returnResponse = JsonUtility.FromJson<WeeklyFreebieEligibilityResponse>(jsonResult);

                            // If deserialization gives no object, a blank one is substituted, so
                            // the defaults below still apply and this path never stores null.
                            if (returnResponse == null)
                                returnResponse = new WeeklyFreebieEligibilityResponse();

                            // A missing or empty resultCode is treated as success. For example, a
                            // body of {} ends up stored with resultCode "0" and resultMessage
                            // "Success".
                            if (string.IsNullOrEmpty(returnResponse.resultCode))
                                returnResponse.resultCode = "0";// 0=success

                            // A server-supplied message is kept; only a blank one is filled in.
                            if (string.IsNullOrEmpty(returnResponse.resultMessage))
                                returnResponse.resultMessage = "Success";

                            // The response is stored only after normalizing, so readers never see
                            // the blank values.
                            instance.weeklyFreebieEligibilityResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new WeeklyFreebieEligibilityResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.weeklyFreebieEligibilityResponse = returnResponse;
                        }

                        // An expired session is handled as in the status call:
                        // RefreshSessionIfExpired is awaited, then the loop retries within the
                        // same attempt budget.
                        if (returnResponse != null && IsSessionExpiredResponse(returnResponse.resultCode))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        else if (returnResponse != null && IsConcurrentSessionResponse(returnResponse.resultCode))
                        {// stop execution if user has opened the game in another device/browser
                            // Clearing success leaves the do-while condition true, so further
                            // attempts follow until tryCount reaches MAX_RETRY.
                            success = false;
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // As elsewhere, the callback fires once whatever the outcome, including after all retries
        // fail.
        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// Builds the claim payload on the caller's side. JsonUtility serializes only the serializable
    /// fields of ProgressionClaimRequest, and the resulting string is reused unchanged for every
    /// retry.
    /// </summary>
    public static void ClaimProgressionQuest(string accountWalletId, string claimQuestId, UnityAction callbackAction)
    {
        ProgressionClaimRequest progressionClaimRequest = new ProgressionClaimRequest(accountWalletId, claimQuestId);
        string jsonProgressionClaimdRequest = JsonUtility.ToJson(progressionClaimRequest);

        instance.StartCoroutineCallClaimProgressionQuest(jsonProgressionClaimdRequest, callbackAction);
    }

    /// <summary>
    /// Takes JSON that is already serialized, so whatever string is passed becomes the request body
    /// as-is.
    /// </summary>
    public void StartCoroutineCallClaimProgressionQuest(string payload, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallClaimProgressionQuest(payload, callbackAction));
    }

    /// <summary>
    /// The only POST in this group. It does not wait on the gym-earning step and checks only the
    /// session-expired code, so a parsed reply carrying a concurrent-session or other failure code
    /// ends the loop.
    /// </summary>
    IEnumerator CallClaimProgressionQuest(string payload, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // The (url, method) constructor attaches no upload or download handler, which is why
            // both are assigned explicitly below.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + CLAIM_PROGRESSION_QUEST_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);
                // The payload is encoded as UTF-8 on each attempt, and UploadHandlerRaw sends
                // those bytes unchanged.
                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                // Without this buffer, downloadHandler would be null, and reading its text on
                // success would throw into the catch, storing an exception response.
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                // The request is logged after the body is attached, once per attempt.
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // The result is stored in instance.progressionClaimResponse; every branch writes
                // it, so no attempt leaves a stale value from an earlier call.
                ProgressionClaimResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new ProgressionClaimResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.progressionClaimResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new ProgressionClaimResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.progressionClaimResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new ProgressionClaimResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.progressionClaimResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // A parsed claim reply sets success even when its resultCode reports a
                            // server-side refusal; only the session-expired code below forces a
                            // retry.
                            returnResponse = JsonUtility.FromJson<ProgressionClaimResponse>(jsonResult);
                            instance.progressionClaimResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new ProgressionClaimResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.progressionClaimResponse = returnResponse;
                        }

                        // Compares resultCode directly with SESSION_EXPIRED_RESULT_CODE instead of
                        // calling IsSessionExpiredResponse. The null checks keep Equals from being
                        // called on a missing code.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
            callbackAction();
    }


    /// <summary>
    /// Collects a single mail item for a wallet; the result lands in instance.collectMailResponse.
    /// </summary>
    public static void CollectMail(string accountWalletId, string accountMailId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallCollectMail(accountWalletId, accountMailId, callbackAction);
    }


    public void StartCoroutineCallCollectMail(string accountWalletId, string accountMailId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallCollectMail(accountWalletId, accountMailId, callbackAction));
    }

    /// <summary>
    /// The mail, quest-claim and item operations below share one shape: a GET with query
    /// parameters, no gym-earning wait, and a retry only for transport errors, parse failures or
    /// the session-expired code.
    /// </summary>
    IEnumerator CallCollectMail(string accountWalletId, string accountMailId, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // accountWalletId and accountMailId are appended without escaping, so they must
            // already be URL-safe to keep the query intact.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + COLLECT_MAIL_SERVICE_NAME + "?id=" + accountWalletId + "&accountMailId=" + accountMailId))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // Reuses GenericItemResponse, the same response type as the collect-all, claim-all
                // and item calls, so callers can read every one of them with one shape.
                GenericItemResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.collectMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.collectMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.collectMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // Any successful parse ends the loop, so a server failure code other
                            // than session expiry becomes the final stored result that the
                            // callback sees.
                            returnResponse = JsonUtility.FromJson<GenericItemResponse>(jsonResult);

                            instance.collectMailResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new GenericItemResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.collectMailResponse = returnResponse;
                        }

                        // The refresh runs inside the Success case only. A session problem
                        // reported as an HTTP error status goes through ProtocolError and is
                        // retried without any refresh.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
            callbackAction();
    }


    /// <summary>
    /// Collects all mail for a wallet into instance.collectAllMailResponse.
    /// </summary>
    public static void CollectAllMail(string accountWalletId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallCollectAllMail(accountWalletId, callbackAction);
    }

    public void StartCoroutineCallCollectAllMail(string accountWalletId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallCollectAllMail(accountWalletId, callbackAction));
    }

    IEnumerator CallCollectAllMail(string accountWalletId, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // This is the only mail call that escapes the wallet id.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + COLLECT_ALL_MAIL_SERVICE_NAME + "?id=" + UnityWebRequest.EscapeURL(accountWalletId)))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.collectAllMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.collectAllMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        // Unlike the other ProtocolError branches, this one reads the response
                        // headers and lets BuildGenericItemErrorResponse build the result from the
                        // request and the bracketed error text. success still stays false, so the
                        // call is retried.
                        ReadResponseHeaders(webRequest);
                        returnResponse = BuildGenericItemErrorResponse(webRequest, "ProtocolError [" + webRequest.error + "]");
                        instance.collectAllMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // A parsed reply replaces whatever an earlier failed attempt had
                            // stored in collectAllMailResponse.
                            returnResponse = JsonUtility.FromJson<GenericItemResponse>(jsonResult);

                            instance.collectAllMailResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new GenericItemResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.collectAllMailResponse = returnResponse;
                        }

                        // The same session-expired check as the single-mail call, so a refreshed
                        // session gets one of the remaining attempts.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// Removes a mail and stores the outcome in instance.removeMailResponse as a GenericResponse, a
    /// different type from the GenericItemResponse returned by the collect calls.
    /// </summary>
    public static void RemoveMail(string accountWalletId, string accountMailId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallRemoveMail(accountWalletId, accountMailId, callbackAction);
    }


    public void StartCoroutineCallRemoveMail(string accountWalletId, string accountMailId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallRemoveMail(accountWalletId, accountMailId, callbackAction));
    }

    IEnumerator CallRemoveMail(string accountWalletId, string accountMailId, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // The parameters match CollectMail, and both ids are appended unescaped in the same
            // way.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + REMOVE_MAIL_SERVICE_NAME + "?id=" + accountWalletId + "&accountMailId=" + accountMailId))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // GenericResponse is used here, so callers read removeMailResponse as a different
                // type from the collect fields.
                GenericResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new GenericResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.removeMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new GenericResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.removeMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new GenericResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.removeMailResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // Parse failures throw into the catch, which stores code "1" and
                            // leaves success false for another attempt.
                            returnResponse = JsonUtility.FromJson<GenericResponse>(jsonResult);

                            instance.removeMailResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new GenericResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.removeMailResponse = returnResponse;
                        }

                        // An expired session clears success and awaits the refresh, so the removal
                        // is sent again rather than reported.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// Claims all quests for a wallet; the result goes to instance.claimAllQuestsResponse.
    /// </summary>
    public static void ClaimAllQuests(string accountWalletId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallClaimAllQuests(accountWalletId, callbackAction);
    }

    public void StartCoroutineCallClaimAllQuests(string accountWalletId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallClaimAllQuests(accountWalletId, callbackAction));
    }

    IEnumerator CallClaimAllQuests(string accountWalletId, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // The wallet id is appended unescaped as the id parameter.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + CLAIM_ALL_QUESTS_SERVICE_NAME + "?id=" + accountWalletId))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.claimAllQuestsResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.claimAllQuestsResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.claimAllQuestsResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // The parsed reply is stored before the session check, so an
                            // expired-session reply stays visible in claimAllQuestsResponse while
                            // the retry is pending.
                            returnResponse = JsonUtility.FromJson<GenericItemResponse>(jsonResult);

                            instance.claimAllQuestsResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new GenericItemResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.claimAllQuestsResponse = returnResponse;
                        }

                        // This retry path depends on resultCode matching
                        // SESSION_EXPIRED_RESULT_CODE exactly, so only that code triggers the
                        // refresh.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // The callback runs after the last attempt, so its delay is bounded by MAX_RETRY attempts
        // plus the retry delays and any refresh time.
        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// Follows the same flow as ClaimAllQuests but calls a different service and stores its result
    /// in instance.claimAllSeasonQuestsResponse.
    /// </summary>
    public static void ClaimAllSeasonQuests(string accountWalletId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallClaimAllSeasonQuests(accountWalletId, callbackAction);
    }

    public void StartCoroutineCallClaimAllSeasonQuests(string accountWalletId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallClaimAllSeasonQuests(accountWalletId, callbackAction));
    }

    IEnumerator CallClaimAllSeasonQuests(string accountWalletId, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // The wallet id is again passed unescaped as id.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + CLAIM_ALL_SEASON_QUESTS_SERVICE_NAME + "?id=" + accountWalletId))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.claimAllSeasonQuestsResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.claimAllSeasonQuestsResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.claimAllSeasonQuestsResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // A successful parse, whatever its resultCode, sets success unless the
                            // check below clears it.
                            returnResponse = JsonUtility.FromJson<GenericItemResponse>(jsonResult);

                            instance.claimAllSeasonQuestsResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new GenericItemResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.claimAllSeasonQuestsResponse = returnResponse;
                        }

                        // Only the session-expired code clears success here; every other parsed
                        // code ends the loop.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// This overload fixes count at 1, so it behaves the same as calling the four-argument overload
    /// with 1.
    /// </summary>
    public static void UpgradeItem(string accountWalletId, string accountItemId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallUpgradeItem(accountWalletId, accountItemId, 1, callbackAction);
    }

    /// <summary>
    /// count is forwarded without any range check and reaches the query string as-is.
    /// </summary>
    public static void UpgradeItem(string accountWalletId, string accountItemId, int count, UnityAction callbackAction)
    {
        instance.StartCoroutineCallUpgradeItem(accountWalletId, accountItemId, count, callbackAction);
    }

    /// <summary>
    /// Starts the coroutine on this component, so its lifetime is tied to this GameObject staying
    /// active.
    /// </summary>
    public void StartCoroutineCallUpgradeItem(string accountWalletId, string accountItemId, int count, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallUpgradeItem(accountWalletId, accountItemId, count, callbackAction));
    }

    IEnumerator CallUpgradeItem(string accountWalletId, string accountItemId, int count, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // Here id carries the item id and the wallet goes in accountWalletId, the reverse of
            // the mail calls. For example, item a1, wallet w9 and count 3 produce
            // ?id=a1&accountWalletId=w9&count=3, with nothing escaped.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + UPGRADE_ITEM_SERVICE_NAME + "?id=" + accountItemId + "&accountWalletId=" + accountWalletId + "&count=" + count))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.upgradeItemResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.upgradeItemResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.upgradeItemResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // The parsed reply goes to instance.upgradeItemResponse before the
                            // session check.
                            returnResponse = JsonUtility.FromJson<GenericItemResponse>(jsonResult);

                            instance.upgradeItemResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new GenericItemResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.upgradeItemResponse = returnResponse;
                        }

                        // When the session has expired, the upgrade request is sent again after
                        // the refresh, with the same count.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// Enchants an item using a second base item id; the result goes to
    /// instance.enchantItemResponse.
    /// </summary>
    public static void EnchantItem(string accountWalletId, string accountItemId, string enchantItemBaseId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallEnchantItem(accountWalletId, accountItemId, enchantItemBaseId, callbackAction);
    }

    public void StartCoroutineCallEnchantItem(string accountWalletId, string accountItemId, string enchantItemBaseId, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallEnchantItem(accountWalletId, accountItemId, enchantItemBaseId, callbackAction));
    }

    IEnumerator CallEnchantItem(string accountWalletId, string accountItemId, string enchantItemBaseId, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            if (++tryCount > 1)
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

            // All three values are appended unescaped, so each must already be URL-safe.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + ENCHANT_ITEM_SERVICE_NAME + "?id=" + accountItemId + "&accountWalletId=" + accountWalletId + "&enchantItemBaseId=" + enchantItemBaseId))
            {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse returnResponse = null;
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ConnectionError";
                        instance.enchantItemResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.enchantItemResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        returnResponse = new GenericItemResponse();
                        returnResponse.resultCode = "1";
                        returnResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.enchantItemResponse = returnResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string jsonResult = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // Parsing into GenericItemResponse follows the upgrade call; only
                            // declared fields are filled.
                            returnResponse = JsonUtility.FromJson<GenericItemResponse>(jsonResult);

                            instance.enchantItemResponse = returnResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            returnResponse = new GenericItemResponse();
                            returnResponse.resultCode = "1";
                            returnResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.enchantItemResponse = returnResponse;
                        }
            
                        // A session-expired code triggers the refresh and a retry within the same
                        // attempt limit.
                        if (returnResponse != null && returnResponse.resultCode != null && returnResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {// result code 4 session expired
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // The callback fires once, after the final attempt, whatever that attempt returned.
        if (callbackAction != null)
            callbackAction();
    }

    /// <summary>
    /// Resets an item with count fixed at 1; no overload in this class accepts a different count.
    /// </summary>
    public static void ResetItem(string accountWalletId, string accountItemId, UnityAction callbackAction)
    {
        instance.StartCoroutineCallResetItem(accountWalletId, accountItemId, 1, callbackAction);
    }
    /// <summary>
    /// Forwards count to CallResetItem and runs it as a coroutine on this component.
    /// </summary>
    public void StartCoroutineCallResetItem(string accountWalletId, string accountItemId, int count, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallResetItem(accountWalletId, accountItemId, count, callbackAction));
    }
}
