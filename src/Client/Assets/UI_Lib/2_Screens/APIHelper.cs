/*
 * Sends game-service POST requests for exploration, equipment and team actions, and stores each
 * parsed reply on a shared instance field for the caller to read. Each action has a static entry
 * point that forwards to an instance method. That method turns the request object into JSON with
 * JsonUtility and starts a coroutine. The coroutine posts the JSON and turns connection,
 * data-processing, protocol or parsing failures into a response object with resultCode "1". It
 * retries after a real-time delay until a reply parses without the session-expired code or
 * MAX_RETRY attempts are used. The callback takes no arguments, so callers must read the matching
 * instance field, such as initiateExploreResponse, to learn the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Text;
using UnityEngine.Networking;

public partial class APIHelper : MonoBehaviour
{
    /// <summary>
    /// Posts the already serialized payload to the initiate-explore service, leaves the outcome in
    /// instance.initiateExploreResponse, and then invokes callbackAction once, whether the attempts
    /// succeeded or not.
    /// </summary>
    IEnumerator CallInitiateExplore(string payload, UnityAction callbackAction)
    {
        // tryCount counts attempts including the first one; success becomes true only when a
        // Success result parses, and it is reset if the parsed code is the session-expired one.
        int tryCount = 0;
        bool success = false;

        // The do-while runs its body at least once, so one request is sent even when MAX_RETRY is
        // zero or negative. With a limit of 3 and every attempt failing, attempt 1 goes out at
        // once, attempts 2 and 3 each wait first, and the loop exits after the third.
        do
        {
            tryCount++;

            // The wait comes before the send inside the loop, so the first attempt is not delayed
            // and no delay follows the final attempt.
            if (tryCount > 1)
            {
                // The real-time wait ignores Time.timeScale, so retries still proceed while the
                // game runs with a time scale of 0.
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // A new request is built on every pass because a UnityWebRequest can be sent only
            // once. The using block disposes it at the end of the pass, after its result has been
            // copied into a response object.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_EXPLORE_SERVICE_NAME, "POST"))
            {
                // SetRequestHeaders runs on each new request, so anything it reads is read again
                // for each attempt, including the attempt that follows RefreshSessionIfExpired.
                SetRequestHeaders(webRequest);

                // The same payload string is encoded as UTF-8 again for each attempt; the request
                // object itself was turned into JSON only once, when the coroutine was started.
                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                // DownloadHandlerBuffer keeps the whole body in memory so that
                // downloadHandler.text can be read after the send completes.
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                // LogApiCall runs once per attempt, before the send, so retries each get their own
                // call.
                LogApiCall(webRequest);

                // Yielding the send operation suspends the coroutine until the request finishes;
                // webRequest.result is read only after that.
                yield return webRequest.SendWebRequest();
                // Declared fresh on every pass and left null on the default branch, so no earlier
                // attempt's object is checked for session expiry.
                InitiateExploreResponse explorationResponse = null;

                // Three failure results build a client-side response, Success parses the body, and
                // any other result falls to default without touching the stored field.
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        // Failures that produced no parsable reply use the same response type with
                        // resultCode "1", so a caller checks one field for both server-reported
                        // and client-side errors.
                        explorationResponse = new InitiateExploreResponse();
                        explorationResponse.resultCode = "1";
                        // ConnectionError gets a bare label, while the other two append
                        // webRequest.error in brackets; for example, an error text of "Not Found"
                        // on a ProtocolError gives "ProtocolError [Not Found]".
                        explorationResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        // Stored even though success stays false, so if this was the last attempt
                        // the caller sees this failure in initiateExploreResponse.
                        instance.initiateExploreResponse = explorationResponse;
                        break;

                    // Success means the request completed without a connection, protocol or
                    // data-processing error; the body may still be malformed or carry an error
                    // code of the service's own.
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            // Reading the body, reading the headers and parsing all sit inside the
                            // try, so an exception from any of them becomes a response instead of
                            // ending the coroutine.
                            string result = webRequest.downloadHandler.text;

                            // ReadResponseHeaders runs only on Success and before parsing; if it
                            // throws, the body is never parsed and the catch branch records the
                            // exception.
                            ReadResponseHeaders(webRequest);
                            // JsonUtility fills fields whose names match JSON keys and leaves the
                            // rest at their defaults, so resultCode can be null when the body
                            // lacks that key.
                            explorationResponse = JsonUtility.FromJson<InitiateExploreResponse>(result);
                            instance.initiateExploreResponse = explorationResponse;
                            // Marked successful whatever resultCode the server returned. Only the
                            // session-expired code is sent again below, and every other code ends
                            // the loop and is left for the caller to interpret.
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // On an exception success stays false, so the same payload is sent
                            // again after the delay if attempts remain.
                            explorationResponse = new InitiateExploreResponse();
                            explorationResponse.resultCode = "1";
                            // Only the exception message is kept; its type and stack trace are not
                            // stored.
                            explorationResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.initiateExploreResponse = explorationResponse;
                        }

                        // The null checks keep Equals from throwing when the response object or
                        // its resultCode is missing. The comparison is an exact string match
                        // against SESSION_EXPIRED_RESULT_CODE.
                        if (explorationResponse != null && explorationResponse.resultCode != null && explorationResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            // Resetting success forces another pass, which uses one of the
                            // remaining attempts. If this was the last attempt, the loop exits
                            // after the refresh and the stored response still carries the
                            // session-expired code.
                            success = false;
                            // The coroutine waits on the refresh before the loop condition is
                            // checked and before the delay and resend.
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    // Any other result, such as a request still in progress, leaves success false
                    // and the stored field unchanged, so another attempt follows if any remain,
                    // and the field may still hold a value from an earlier call.
                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // Runs once per coroutine run, after the final attempt; the null-conditional call makes
        // the callback optional. If the component that started the coroutine is disabled or
        // destroyed mid-run, Unity stops the coroutine and the callback never runs.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry for the move action. It returns at once, and it needs the static instance to be
    /// assigned, or the call throws a NullReferenceException.
    /// </summary>
    public static void MoveExplore(MoveExploreRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineMoveExplore(request, callbackAction);
    }

    /// <summary>
    /// Turns the request into JSON at call time, so later changes to the request object do not
    /// alter what is sent, on retries included.
    /// </summary>
    public void StartCoroutineMoveExplore(MoveExploreRequest request, UnityAction callbackAction)
    {
        // StartCoroutine is called on this component while the enumerator comes from instance; the
        // coroutine's lifetime follows the component that started it, which is the shared instance
        // when called through MoveExplore.
        StartCoroutine(instance.CallMoveExplore(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Same attempt loop as the initiate-explore coroutine, posting to MOVE_EXPLORE_SERVICE_NAME
    /// and leaving MoveExploreResponse results in instance.moveExploreResponse.
    /// </summary>
    IEnumerator CallMoveExplore(string payload, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            // Incremented before the delay check, so the value is 1 on the first pass and the
            // check below skips the wait only then.
            tryCount++;

            if (tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            // The URL is rebuilt on each attempt from GetBaseGameServicesUrl, so the base URL is
            // read again for every attempt.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + MOVE_EXPLORE_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // A fresh local on each attempt, so a previous attempt's parsed reply is never
                // checked again.
                MoveExploreResponse explorationResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        explorationResponse = new MoveExploreResponse();
                        explorationResponse.resultCode = "1";
                        explorationResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        // Overwrites any earlier move response, including one left from a previous
                        // call of this action.
                        instance.moveExploreResponse = explorationResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // If the body is not valid JSON, JsonUtility throws, and the catch
                            // below records its message instead of ending the coroutine.
                            explorationResponse = JsonUtility.FromJson<MoveExploreResponse>(result);
                            instance.moveExploreResponse = explorationResponse;
                            // Setting success here ends the loop after this pass unless the
                            // session-expired check below clears it again.
                            success = true;
                        }
                        catch (Exception e)
                        {
                            explorationResponse = new MoveExploreResponse();
                            explorationResponse.resultCode = "1";
                            explorationResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.moveExploreResponse = explorationResponse;
                        }

                        // Checked after both the try and catch paths, so it tests whichever object
                        // this attempt produced.
                        if (explorationResponse != null && explorationResponse.resultCode != null && explorationResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            // The next attempt resends the same payload once the refresh and the
                            // retry delay are done.
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        // Leaves moveExploreResponse untouched, so after a run made up only of
                        // such results the field holds whatever it held before the call.
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // The callback fires once moveExploreResponse holds the last result that was stored.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// The camp action takes a GenericExploreRequest and returns at once; its outcome appears later
    /// in instance.campExploreResponse.
    /// </summary>
    public static void CampExplore(GenericExploreRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCampExplore(request, callbackAction);
    }

    public void StartCoroutineCampExplore(GenericExploreRequest request, UnityAction callbackAction)
    {
        // Because the method returns as soon as the coroutine starts, several actions can be in
        // flight at once. Two overlapping calls of the same action write the same field, so the
        // one that finishes later determines what it holds.
        StartCoroutine(instance.CallCampExplore(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Camp coroutine: posts to CAMP_EXPLORE_SERVICE_NAME and parses replies as
    /// GenericExploreResponse into instance.campExploreResponse.
    /// </summary>
    IEnumerator CallCampExplore(string payload, UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do
        {
            tryCount++;

            if (tryCount > 1)
            {
                // Each delay adds API_RETRY_DELAY_SECONDS to the time before the callback; n
                // attempts that all fail include n - 1 delays.
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The method is POST and the body is raw UTF-8 bytes; any content type comes only from
            // what SetRequestHeaders adds.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + CAMP_EXPLORE_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // The local is typed to the camp reply so the stored field keeps its declared
                // type.
                GenericExploreResponse explorationResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        explorationResponse = new GenericExploreResponse();
                        explorationResponse.resultCode = "1";
                        // The nested conditional tests ConnectionError and then
                        // DataProcessingError, so ProtocolError is the remaining case inside this
                        // branch.
                        explorationResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        // Stored on every failed attempt, so each retry replaces the previous
                        // failure message.
                        instance.campExploreResponse = explorationResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // A body that is valid JSON but holds none of the expected keys still
                            // parses, with fields left at their defaults.
                            explorationResponse = JsonUtility.FromJson<GenericExploreResponse>(result);
                            instance.campExploreResponse = explorationResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // The catch rebuilds the reply from scratch, discarding any partly
                            // filled object.
                            explorationResponse = new GenericExploreResponse();
                            explorationResponse.resultCode = "1";
                            explorationResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.campExploreResponse = explorationResponse;
                        }

                        // An exact, case-sensitive string comparison; codes that differ only in
                        // case or whitespace do not trigger a refresh.
                        if (explorationResponse != null && explorationResponse.resultCode != null && explorationResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            // Control returns here only after the refresh finishes, and the break
                            // then leaves the switch.
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    // No response object is created here, so campExploreResponse keeps its earlier
                    // value.
                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // The caller's callback runs after the using block has disposed the final request.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// The harvest action takes a HarvestExploreRequest, but its reply is parsed as
    /// GenericItemResponse into instance.harvestExploreResponse.
    /// </summary>
    public static void HarvestExplore(HarvestExploreRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineHarvestExplore(request, callbackAction);
    }

    public void StartCoroutineHarvestExplore(HarvestExploreRequest request, UnityAction callbackAction)
    {
        // The JSON string captured here is the only input the coroutine uses, apart from the
        // shared instance's fields and helpers.
        StartCoroutine(instance.CallHarvestExplore(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Harvest coroutine: posts to HARVEST_EXPLORE_SERVICE_NAME and follows the same attempt, store
    /// and callback order as the other actions.
    /// </summary>
    IEnumerator CallHarvestExplore(string payload, UnityAction callbackAction)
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

            // Each pass disposes its request before the next one is created, so at most one
            // harvest request from this coroutine exists at a time.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + HARVEST_EXPLORE_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // Shares its type with the remove-equip reply but is stored in a separate field,
                // so the two results do not overwrite each other.
                GenericItemResponse explorationResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        // The failure reply has only resultCode and resultMessage set; other
                        // fields of GenericItemResponse stay at their defaults.
                        explorationResponse = new GenericItemResponse();
                        explorationResponse.resultCode = "1";
                        explorationResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        instance.harvestExploreResponse = explorationResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // Parsing happens after ReadResponseHeaders, so any state that call
                            // sets up exists before the reply is stored.
                            explorationResponse = JsonUtility.FromJson<GenericItemResponse>(result);
                            instance.harvestExploreResponse = explorationResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // Built only when something in the try threw, including a throw from
                            // ReadResponseHeaders after the body was read.
                            explorationResponse = new GenericItemResponse();
                            explorationResponse.resultCode = "1";
                            explorationResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.harvestExploreResponse = explorationResponse;
                        }

                        // A session-expired code consumes an attempt just as a failure does.
                        if (explorationResponse != null && explorationResponse.resultCode != null && explorationResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        // Falls through with success false, leaving the loop condition to decide
                        // whether to try again.
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // Callers reading harvestExploreResponse in this callback see the last value stored.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Removes equipment with a GenericItemRequest and leaves the reply in
    /// instance.removeEquipResponse; the static form needs the instance to be assigned.
    /// </summary>
    public static void RemoveEquip(GenericItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineRemoveEquip(request, callbackAction);
    }

    public void StartCoroutineRemoveEquip(GenericItemRequest request, UnityAction callbackAction)
    {
        // The request is turned into JSON here and not in the coroutine, so a null request reaches
        // JsonUtility at this point, before any coroutine starts.
        StartCoroutine(instance.CallRemoveEquip(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Remove-equip coroutine: posts to REMOVE_EQUIP_SERVICE_NAME and parses GenericItemResponse
    /// replies.
    /// </summary>
    IEnumerator CallRemoveEquip(string payload, UnityAction callbackAction)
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

            // The service path is appended directly to the base URL, so any separator must come
            // from one of those two values.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + REMOVE_EQUIP_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // Null until the switch assigns it, which it does in every branch except default.
                GenericItemResponse removeEquipResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        // A client-side failure reply with resultCode "1", so callers cannot tell
                        // it from a server reply that also uses "1" except through resultMessage.
                        removeEquipResponse = new GenericItemResponse();
                        removeEquipResponse.resultCode = "1";
                        removeEquipResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        instance.removeEquipResponse = removeEquipResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // The parsed reply replaces removeEquipResponse before the session
                            // check, so an expired-session reply is visible in the field while the
                            // refresh runs.
                            removeEquipResponse = JsonUtility.FromJson<GenericItemResponse>(result);
                            instance.removeEquipResponse = removeEquipResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // Built only when the body or headers could not be processed.
                            removeEquipResponse = new GenericItemResponse();
                            removeEquipResponse.resultCode = "1";
                            removeEquipResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.removeEquipResponse = removeEquipResponse;
                        }

                        // Session expiry is checked only on the Success path; failure replies
                        // built above never trigger a refresh.
                        if (removeEquipResponse != null && removeEquipResponse.resultCode != null && removeEquipResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            // After the refresh the loop condition is checked with success false,
                            // so the call is repeated only if attempts remain.
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // Runs after the last attempt whether the equipment was removed or not; the caller decides
        // from removeEquipResponse.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Creates a team from a CreateTeamRequest; the reply lands in instance.createTeamResponse.
    /// </summary>
    public static void CreateTeam(CreateTeamRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCreateTeam(request, callbackAction);
    }

    public void StartCoroutineCreateTeam(CreateTeamRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallCreateTeam(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Create-team coroutine: posts to CREATE_TEAM_SERVICE_NAME and parses GenericTeamResponse
    /// replies.
    /// </summary>
    IEnumerator CallCreateTeam(string payload, UnityAction callbackAction)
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

            // The request object is local to this pass, and the using block disposes it even when
            // the pass leaves the block early.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + CREATE_TEAM_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // Reset to null at the start of each attempt.
                GenericTeamResponse teamResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        teamResponse = new GenericTeamResponse();
                        teamResponse.resultCode = "1";
                        teamResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        instance.createTeamResponse = teamResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // JsonUtility maps only fields that GenericTeamResponse exposes for
                            // serialization; extra keys in the body are ignored.
                            teamResponse = JsonUtility.FromJson<GenericTeamResponse>(result);
                            instance.createTeamResponse = teamResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // Any exception in the parse path becomes a reply with resultCode "1"
                            // and the exception text in resultMessage.
                            teamResponse = new GenericTeamResponse();
                            teamResponse.resultCode = "1";
                            teamResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.createTeamResponse = teamResponse;
                        }

                        // Only an exact match with SESSION_EXPIRED_RESULT_CODE triggers a refresh
                        // and another attempt; other codes end the loop.
                        if (teamResponse != null && teamResponse.resultCode != null && teamResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            // Waiting on the refresh keeps a resend from going out before it
                            // finishes.
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // The callback runs after createTeamResponse holds the last result that was stored.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Updates a team; it shares the GenericTeamResponse type with create-team but stores the reply
    /// in updateTeamResponse, so the two results stay separate.
    /// </summary>
    public static void UpdateTeam(UpdateTeamRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineUpdateTeam(request, callbackAction);
    }

    public void StartCoroutineUpdateTeam(UpdateTeamRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallUpdateTeam(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Update-team coroutine: posts to UPDATE_TEAM_SERVICE_NAME with the same retry and refresh
    /// rules.
    /// </summary>
    IEnumerator CallUpdateTeam(string payload, UnityAction callbackAction)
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

            // A new request per attempt, so no upload or download state from a failed attempt is
            // reused.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + UPDATE_TEAM_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // Typed like the create-team reply, but assigned only to updateTeamResponse.
                GenericTeamResponse teamResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        teamResponse = new GenericTeamResponse();
                        teamResponse.resultCode = "1";
                        teamResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        instance.updateTeamResponse = teamResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // Stored before the session check, so the field holds the server's
                            // reply even when a retry follows.
                            teamResponse = JsonUtility.FromJson<GenericTeamResponse>(result);
                            instance.updateTeamResponse = teamResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // The exception path leaves success false, so a body that never parses
                            // is sent again until attempts run out.
                            teamResponse = new GenericTeamResponse();
                            teamResponse.resultCode = "1";
                            teamResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.updateTeamResponse = teamResponse;
                        }

                        // Runs after both the try and catch paths.
                        if (teamResponse != null && teamResponse.resultCode != null && teamResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // The callback fires once, after the final attempt, whatever the result.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Sets the default team. It and the arena defense call both take a SetTeamRequest and differ
    /// only in service name and in the field that receives the reply.
    /// </summary>
    public static void SetDefaultTeam(SetTeamRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineSetDefaultTeam(request, callbackAction);
    }

    public void StartCoroutineSetDefaultTeam(SetTeamRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallSetDefaultTeam(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Set-default-team coroutine: posts to SET_DEFAULT_TEAM_SERVICE_NAME and parses a plain
    /// GenericResponse into setDefaultTeamResponse.
    /// </summary>
    IEnumerator CallSetDefaultTeam(string payload, UnityAction callbackAction)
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

            // The POST is built with the method string "POST" and the full URL; the body handler
            // is attached before the send.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + SET_DEFAULT_TEAM_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // GenericResponse is used since only the result code and message are read here.
                GenericResponse teamResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        teamResponse = new GenericResponse();
                        teamResponse.resultCode = "1";
                        teamResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        instance.setDefaultTeamResponse = teamResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // A reply whose JSON lacks resultCode parses with resultCode null; the
                            // null check below skips the session comparison for it.
                            teamResponse = JsonUtility.FromJson<GenericResponse>(result);
                            instance.setDefaultTeamResponse = teamResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // The failure reply replaces any previous setDefaultTeamResponse.
                            teamResponse = new GenericResponse();
                            teamResponse.resultCode = "1";
                            teamResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.setDefaultTeamResponse = teamResponse;
                        }

                        // A session-expired reply is stored first and then retried, so if attempts
                        // run out it remains in the field.
                        if (teamResponse != null && teamResponse.resultCode != null && teamResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // After this call the caller should read setDefaultTeamResponse for the result.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Sets the arena defense team from a SetTeamRequest; the reply lands in
    /// instance.setArenaDefTeamResponse.
    /// </summary>
    public static void SetArenaDefTeam(SetTeamRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineSetArenaDefTeam(request, callbackAction);
    }

    public void StartCoroutineSetArenaDefTeam(SetTeamRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallSetArenaDefTeam(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Arena-defense coroutine: posts to SET_ARENA_DEF_TEAM_SERVICE_NAME with the same loop as
    /// set-default-team.
    /// </summary>
    IEnumerator CallSetArenaDefTeam(string payload, UnityAction callbackAction)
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

            // Only the service name differs from the set-default-team request; headers, body and
            // handlers are set the same way.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + SET_ARENA_DEF_TEAM_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // Null again on each pass.
                GenericResponse teamResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        teamResponse = new GenericResponse();
                        teamResponse.resultCode = "1";
                        teamResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        instance.setArenaDefTeamResponse = teamResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            teamResponse = JsonUtility.FromJson<GenericResponse>(result);
                            // Written to its own field, so a set-default-team call running at the
                            // same time cannot overwrite it.
                            instance.setArenaDefTeamResponse = teamResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            teamResponse = new GenericResponse();
                            teamResponse.resultCode = "1";
                            teamResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.setArenaDefTeamResponse = teamResponse;
                        }

                        // On a match, the refresh runs before another attempt is made.
                        if (teamResponse != null && teamResponse.resultCode != null && teamResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // The callback receives nothing; the outcome is in setArenaDefTeamResponse.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Renames a team from a SetTeamNameRequest; the reply lands in instance.setTeamNameResponse.
    /// </summary>
    public static void SetTeamName(SetTeamNameRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineSetTeamName(request, callbackAction);
    }

    public void StartCoroutineSetTeamName(SetTeamNameRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallSetTeamName(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Set-team-name coroutine: posts to SET_TEAM_NAME_SERVICE_NAME and parses GenericResponse
    /// replies.
    /// </summary>
    IEnumerator CallSetTeamName(string payload, UnityAction callbackAction)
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

            // The same payload is resent on every attempt, so each retry asks for the same name.
            using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + SET_TEAM_NAME_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);

                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();
                // Null until the switch assigns it.
                GenericResponse teamResponse = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        teamResponse = new GenericResponse();
                        teamResponse.resultCode = "1";
                        teamResponse.resultMessage = webRequest.result == UnityWebRequest.Result.ConnectionError ?
                            "ConnectionError" : webRequest.result == UnityWebRequest.Result.DataProcessingError ?
                            "DataProcessingError [" + webRequest.error + "]" : "ProtocolError [" + webRequest.error + "]";
                        instance.setTeamNameResponse = teamResponse;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string result = webRequest.downloadHandler.text;

                            ReadResponseHeaders(webRequest);
                            // The parsed reply is stored and success set before the session code
                            // is examined.
                            teamResponse = JsonUtility.FromJson<GenericResponse>(result);
                            instance.setTeamNameResponse = teamResponse;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            teamResponse = new GenericResponse();
                            teamResponse.resultCode = "1";
                            teamResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.setTeamNameResponse = teamResponse;
                        }

                        // Other codes keep success true and end the loop, leaving the reply for
                        // the caller.
                        if (teamResponse != null && teamResponse.resultCode != null && teamResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;

                    default:
                        break;
                }
            }
        } while (success == false && tryCount < MAX_RETRY);

        // Runs once, after setTeamNameResponse holds the last result that was stored.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Deletes a team from a DeleteTeamRequest, forwarding to the instance method like the other
    /// static entry points.
    /// </summary>
    public static void DeleteTeam(DeleteTeamRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineDeleteTeam(request, callbackAction);
    }

    public void StartCoroutineDeleteTeam(DeleteTeamRequest request, UnityAction callbackAction)
    {
        // The request is turned into JSON at call time and handed to CallDeleteTeam, which runs as
        // a coroutine on this component.
        StartCoroutine(instance.CallDeleteTeam(JsonUtility.ToJson(request), callbackAction));
    }
}
