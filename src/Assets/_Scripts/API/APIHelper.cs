/*
 * Sends game-service requests as POST calls from Unity coroutines and leaves each parsed or built
 * reply in a field of the shared instance. Each public static entry point forwards to an instance
 * method, which serializes the request with JsonUtility and starts a private coroutine. That
 * coroutine builds a fresh UnityWebRequest for each attempt, waits a fixed delay before every
 * retry, and loops until a reply parses or MAX_RETRY attempts are used. Transport failures and
 * parse exceptions become a response object with resultCode "1" and a message, while a
 * session-expired result code runs RefreshSessionIfExpired and tries again. The callback takes no
 * arguments and runs once the loop ends, so callers must read the instance response field to learn
 * the outcome; InitiateBattle and CallEndChallenge share the transaction id held by
 * AxieSessionHelper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public partial class APIHelper : MonoBehaviour
{

    #region TxNonCriticalService

    /// <summary>
    /// Posts the end-challenge payload encrypted rather than as plain JSON, retrying like the other
    /// calls in this class, and stores the result in instance.endChallengeResponse before calling
    /// back. It takes an already serialized string, so whoever starts it must do the JSON step that
    /// the StartCoroutine wrappers do for the other services.
    /// </summary>
    private IEnumerator CallEndChallenge(string payload, UnityAction callbackAction)
    {
        // tryCount counts attempts, becoming 1 on the first pass. success turns true only when a
        // Success reply parses without the session-expired code. Together they bound the loop:
        // were MAX_RETRY 3, for instance, the body would run at most three times with two delays
        // between attempts.
        var tryCount = 0;
        var success = false;

        do
        {
            // The pre-increment lets the first pass skip the delay while every later pass waits
            // first. WaitForSecondsRealtime ignores Time.timeScale, so retries still go ahead
            // while the game is paused or slowed.
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // A new UnityWebRequest is created on each attempt because one request object cannot
            // be sent twice. The using block disposes it, together with its handlers, before the
            // next pass or the callback.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + END_CHALLENGE_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                // The empty array is only an initial value; the out parameter of Encrypt replaces
                // it with the IV used for this message.
                var iv = new byte[] { };

                // Encryption runs inside the loop, so each attempt reads the key from
                // AxieSessionHelper.GetK() again and gets its own IV. After
                // RefreshSessionIfExpired, a retry uses whatever key the session helper returns at
                // that point.
                var message = CryptoHelper.Encrypt(payload, AxieSessionHelper.GetK(), out iv);

                // The IV is Base64-encoded so its raw bytes can travel as a header string, while
                // the body carries only the encrypted message.
                var ivString = Convert.ToBase64String(iv);

                // The encrypted message is a string, so it is sent as UTF-8 bytes, the same way
                // the other calls send their plain JSON.
                var bodyRaw = Encoding.UTF8.GetBytes(message);

                // The IV headers are added per attempt, after the common headers, because each
                // attempt encrypts with a new IV.
                SetIVRequestHeaders(webRequest, ivString);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                // DownloadHandlerBuffer keeps the whole reply in memory, so downloadHandler.text
                // can be read once the send has finished.
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                // Yielding the send operation suspends this coroutine until the request completes;
                // webRequest.result only has meaning after this point.
                yield return webRequest.SendWebRequest();

                EndChallengeResponse response = null;

                // The switch handles the three error results and Success. Each error case builds a
                // response with resultCode "1" and a message naming the failure, and it leaves
                // success false, so the loop tries again if attempts remain.
                switch (webRequest.result)
                {
                    // ConnectionError puts no webRequest.error text into the message, unlike the
                    // data-processing and protocol cases.
                    case UnityWebRequest.Result.ConnectionError:
                        response = new EndChallengeResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.endChallengeResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new EndChallengeResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.endChallengeResponse = response;
                        break;

                    // ProtocolError is Unity's result for an HTTP error status. In this case the
                    // body is not parsed and only webRequest.error is kept in the message.
                    case UnityWebRequest.Result.ProtocolError:
                        response = new EndChallengeResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.endChallengeResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            // ReadResponseHeaders runs before parsing, so it has already run even
                            // when the body then fails to parse.
                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<EndChallengeResponse>(responseStr);
                            // The parsed reply is published before any check below, so callers see
                            // the server's own resultCode and message even when that is the
                            // session-expired code.
                            instance.endChallengeResponse = response;
                            // success is set as soon as parsing returns, whatever the resultCode.
                            // Only the session-expired code below turns it back off, so any other
                            // server error code ends the loop without a retry.
                            success = true;

                            // Clearing the stored transaction id closes the cycle that
                            // InitiateBattle opens by saving one. Because it comes before the
                            // session check, it runs for every reply that parses, including one
                            // that carries the session-expired code.
                            AxieSessionHelper.RemoveTransactionId();
                        }
                        catch (System.Exception e)
                        {
                            // An exception from reading the text, the headers or the JSON is
                            // turned into a response with resultCode "1" and the exception
                            // message. When the exception comes before success is set, the loop
                            // makes another attempt.
                            response = new EndChallengeResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.endChallengeResponse = response;
                        }

                        // The null checks cover a parsed reply that has no resultCode. Only an
                        // exact, case-sensitive match with SESSION_EXPIRED_RESULT_CODE starts a
                        // refresh.
                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            // Yielding the refresh coroutine waits for it to finish before the
                            // loop condition is tested, so the next attempt is sent after the
                            // refresh. If this was the last allowed try, the loop ends and the
                            // stored response still holds the expired reply.
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // The callback runs once after the loop, whether the last attempt succeeded, failed or
        // used up the tries. It receives nothing, so the outcome has to be read from
        // instance.endChallengeResponse.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    #endregion

    #region UpdateEnlistService

    /// <summary>
    /// Static entry point for callers that hold no reference to the helper. It depends on the
    /// shared instance being set, because the coroutine is started through that object.
    /// </summary>
    public static void UpdateEnlistAxie(UpdateEnlistAxieRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineUpdateEnlistAxie(request, callbackAction);
    }

    public void StartCoroutineUpdateEnlistAxie(UpdateEnlistAxieRequest request, UnityAction callbackAction)
    {
        // The request is serialized once here, so every retry sends this same string and later
        // edits to the request object have no effect. The coroutine belongs to the MonoBehaviour
        // this method is called on, and Unity stops it if that GameObject is deactivated or
        // destroyed, in which case the callback never runs.
        StartCoroutine(instance.CallUpdateEnlistAxie(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Uses the same retry loop as CallEndChallenge, except that the JSON payload goes out
    /// unencrypted and the reply is kept in instance.updateEnlistAxieResponse as a GenericResponse.
    /// </summary>
    private IEnumerator CallUpdateEnlistAxie(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The endpoint is the base game-services URL plus the service name constant. It is
            // rebuilt on each attempt, so GetBaseGameServicesUrl is called again for every retry.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + UPDATE_ENLIST_AXIE_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                // Unlike the end-challenge call, this body is the plain JSON string as UTF-8, and
                // no IV headers are added.
                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // Starts as null so the session check below can tell whether a case produced a
                // response.
                GenericResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.updateEnlistAxieResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.updateEnlistAxieResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.updateEnlistAxieResponse = response;
                        break;

                    // A successful parse here has no effect on the session helper; the only step
                    // after it is the session-expired check.
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<GenericResponse>(responseStr);
                            instance.updateEnlistAxieResponse = response;
                            success = true;
                        }
                        catch (System.Exception e)
                        {
                            response = new GenericResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.updateEnlistAxieResponse = response;
                        }

                        // Same session-expired handling as the other calls: success is reset, and
                        // the refresh finishes before the loop decides whether to try again.
                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // Callers read instance.updateEnlistAxieResponse when this fires, because the callback
        // itself carries no result.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    #endregion

    #region CoreBattleService
    /// <summary>
    /// Before the call starts, a non-blank transaction id saved by an earlier battle is written
    /// into request.data.transactionId. This changes the caller's request object in place, while a
    /// blank or missing stored id leaves the field as the caller set it.
    /// </summary>
    public static void InitiateBattle(InitiateBattleRequest request, UnityAction callbackAction)
    {
        if (StringUtil.IsNotBlank(AxieSessionHelper.GetTransactionId()))
        {
            request.data.transactionId = AxieSessionHelper.GetTransactionId();
        }

        instance.StartCoroutineInitiateBattle(request, callbackAction);
    }

    public void StartCoroutineInitiateBattle(InitiateBattleRequest request, UnityAction callbackAction)
    {
        // Serialization comes after InitiateBattle has copied the transaction id in, so the JSON
        // that is sent includes it.
        StartCoroutine(instance.CallInitiateBattle(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Besides storing the reply in instance.initiateBattleResponse, a successful call saves any
    /// non-blank transactionId from response.data through AxieSessionHelper. The next
    /// InitiateBattle reuses that id, and CallEndChallenge clears it.
    /// </summary>
    private IEnumerator CallInitiateBattle(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_BATTLE_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // InitiateBattleResponse carries a data object, which is read below for the
                // transaction id.
                InitiateBattleResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new InitiateBattleResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.initiateBattleResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new InitiateBattleResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.initiateBattleResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new InitiateBattleResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.initiateBattleResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<InitiateBattleResponse>(responseStr);
                            instance.initiateBattleResponse = response;
                            success = true;

                            // The id is saved only when the reply carries a non-blank one, so a
                            // reply without an id keeps any id that is already stored.
                            if (StringUtil.IsNotBlank(response.data.transactionId))
                            {
                                AxieSessionHelper.SetTransactionId(response.data.transactionId);
                            }
                        }
                        catch (System.Exception e)
                        {
                            // Any exception in the try, including one from reading response.data
                            // or from saving the id, lands here and replaces the stored reply with
                            // one whose resultCode is "1".
                            response = new InitiateBattleResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.initiateBattleResponse = response;
                        }

                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // Callers check instance.initiateBattleResponse for the resultCode and data once this
        // callback fires.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    #endregion

    #region ScoutService

    /// <summary>
    /// Starts a scouting request through the shared instance; the reply is read from
    /// instance.initiateScoutingResponse.
    /// </summary>
    public static void InitiateScouting(InitiateScoutingRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineInitiateScouting(request, callbackAction);
    }

    public void StartCoroutineInitiateScouting(InitiateScoutingRequest request, UnityAction callbackAction)
    {
        // Serialized once before the coroutine starts, as in the other wrappers, so every retry
        // sends identical JSON.
        StartCoroutine(instance.CallInitiateScouting(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Stores a GenericScoutingResponse in instance.initiateScoutingResponse, the same field that
    /// the speed-scout and rescouting calls write. If these calls overlap, the field holds
    /// whichever reply was written last when each callback runs.
    /// </summary>
    private IEnumerator CallInitiateScouting(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_SCOUTING_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericScoutingResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<GenericScoutingResponse>(responseStr);
                            // A parsed reply replaces the shared scouting response even when its
                            // resultCode reports an error, because success is set regardless.
                            instance.initiateScoutingResponse = response;
                            success = true;
                        }
                        catch (System.Exception e)
                        {
                            response = new GenericScoutingResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.initiateScoutingResponse = response;
                        }

                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// CancelSession takes the same GenericScoutingRequest type as speed scouting and rescouting,
    /// but its GenericResponse reply is kept apart, in instance.cancelSessionResponse.
    /// </summary>
    public static void CancelSession(GenericScoutingRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCancelSession(request, callbackAction);
    }

    public void StartCoroutineCancelSession(GenericScoutingRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallCancelSession(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Apart from the endpoint and the field it writes, the loop is the same as in the other
    /// services, and a success leaves the session helper untouched.
    /// </summary>
    private IEnumerator CallCancelSession(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + CANCEL_SESSION_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // Only GenericResponse fields are read from the reply, because JsonUtility skips
                // any JSON keys that the type does not declare.
                GenericResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.cancelSessionResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.cancelSessionResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.cancelSessionResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<GenericResponse>(responseStr);
                            instance.cancelSessionResponse = response;
                            success = true;
                        }
                        catch (System.Exception e)
                        {
                            response = new GenericResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.cancelSessionResponse = response;
                        }

                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Speed scouting reuses GenericScoutingRequest and writes its reply to
    /// instance.initiateScoutingResponse, the field shared with CallInitiateScouting and
    /// CallInitiateRescouting.
    /// </summary>
    public static void InitiateSpeedScout(GenericScoutingRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineInitiateSpeedScout(request, callbackAction);
    }

    public void StartCoroutineInitiateSpeedScout(GenericScoutingRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallInitiateSpeedScout(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Runs the retry loop against INITIATE_SPEED_SCOUT_SERVICE_NAME. The reply type and target
    /// field match CallInitiateScouting, so callers of either method read the same field.
    /// </summary>
    private IEnumerator CallInitiateSpeedScout(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_SPEED_SCOUT_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericScoutingResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        // Writing to the shared initiateScoutingResponse field means a failure
                        // here replaces any earlier scouting reply stored there.
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<GenericScoutingResponse>(responseStr);
                            instance.initiateScoutingResponse = response;
                            success = true;
                        }
                        catch (System.Exception e)
                        {
                            response = new GenericScoutingResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.initiateScoutingResponse = response;
                        }

                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// The mass variant takes a GenericMassScoutingRequest and, unlike the single speed scout,
    /// parses only a GenericResponse, into instance.initiateMassScoutingResponse.
    /// </summary>
    public static void InitiateMassSpeedScout(GenericMassScoutingRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineInitiateMassSpeedScout(request, callbackAction);
    }

    public void StartCoroutineInitiateMassSpeedScout(GenericMassScoutingRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallInitiateMassSpeedScout(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Shares instance.initiateMassScoutingResponse with CallInitiateMassRescouting, so the field
    /// holds whichever of the two mass calls wrote it last.
    /// </summary>
    private IEnumerator CallInitiateMassSpeedScout(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_MASS_SPEED_SCOUT_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.initiateMassScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.initiateMassScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.initiateMassScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<GenericResponse>(responseStr);
                            // The reply is published before the session check, so an
                            // expired-session reply is visible in the field until a retry
                            // overwrites it.
                            instance.initiateMassScoutingResponse = response;
                            success = true;
                        }
                        catch (System.Exception e)
                        {
                            response = new GenericResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.initiateMassScoutingResponse = response;
                        }

                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Rescouting uses the single-scout request and reply types and writes
    /// instance.initiateScoutingResponse, just as CallInitiateScouting does.
    /// </summary>
    public static void InitiateRescouting(GenericScoutingRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineInitiateRescouting(request, callbackAction);
    }

    public void StartCoroutineInitiateRescouting(GenericScoutingRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallInitiateRescouting(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Same loop as CallInitiateScouting, aimed at INITIATE_RESCOUTING_SERVICE_NAME; each retry
    /// sends the same serialized payload.
    /// </summary>
    private IEnumerator CallInitiateRescouting(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_RESCOUTING_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericScoutingResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericScoutingResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.initiateScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<GenericScoutingResponse>(responseStr);
                            // success is set for any reply that parses, so only the
                            // session-expired code below leads to another attempt; other error
                            // codes end the loop at once.
                            instance.initiateScoutingResponse = response;
                            success = true;
                        }
                        catch (System.Exception e)
                        {
                            response = new GenericScoutingResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.initiateScoutingResponse = response;
                        }

                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Mass rescouting takes the same GenericMassScoutingRequest type as the mass speed scout.
    /// </summary>
    public static void InitiateMassRescouting(GenericMassScoutingRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineInitiateMassRescouting(request, callbackAction);
    }

    public void StartCoroutineInitiateMassRescouting(GenericMassScoutingRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallInitiateMassRescouting(
            JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Mirrors CallInitiateMassSpeedScout with a different endpoint and writes the same
    /// initiateMassScoutingResponse field.
    /// </summary>
    private IEnumerator CallInitiateMassRescouting(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;

        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_MASS_RESCOUTING_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bodyRaw = Encoding.UTF8.GetBytes(payload);

                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericResponse response = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ConnectionError";
                        // A connection failure here overwrites whatever the mass speed scout last
                        // left in the shared field.
                        instance.initiateMassScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.initiateMassScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        response = new GenericResponse();
                        response.resultCode = "1";
                        response.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.initiateMassScoutingResponse = response;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseStr = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);

                            // Res
                            response = JsonUtility.FromJson<GenericResponse>(responseStr);
                            instance.initiateMassScoutingResponse = response;
                            success = true;
                        }
                        catch (System.Exception e)
                        {
                            response = new GenericResponse();
                            response.resultCode = "1";
                            response.resultMessage = "Exception [" + e.Message + "]";
                            instance.initiateMassScoutingResponse = response;
                        }

                        if (response != null &&
                            response.resultCode != null &&
                            response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Entry point for exploring. Like the other wrappers, it hands the work to the shared
    /// instance.
    /// </summary>
    public static void InitiateExplore(InitiateExploreRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineInitiateExplore(request, callbackAction);
    }

    public void StartCoroutineInitiateExplore(InitiateExploreRequest request, UnityAction callbackAction)
    {
        // The request is serialized with JsonUtility and passed, together with the callback, to
        // the CallInitiateExplore coroutine running on this MonoBehaviour.
        StartCoroutine(instance.CallInitiateExplore(
            JsonUtility.ToJson(request), callbackAction));
    }

    #endregion

}
