/*
 * Coroutines that call the game-services backend over HTTP: three leaderboard fetches and three
 * login exchanges. Each one retries a failed attempt after a real-time delay, up to MAX_RETRY
 * attempts. Every attempt builds a URL from GetBaseGameServicesUrl plus a service name, runs
 * SetRequestHeaders and LogApiCall before sending, and runs ReadResponseHeaders after a successful
 * send. Each attempt then stores a typed response on a shared APIHelper.instance field, with
 * failures recorded as resultCode "1" and a message naming the failure. The callback runs only
 * once the loop ends, so callers read that field to learn the outcome; the login coroutines also
 * update the session helper and may route the callback through SendIdentifyEvent.
 */
using AxieMixer.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public partial class APIHelper : MonoBehaviour {
    /// <summary>
    /// Fetches the hunter leaderboard for one account into getHunterLeaderboardResponse, passing
    /// force as a query flag. The callback runs once, either after a success or after the last
    /// allowed attempt.
    /// </summary>
    IEnumerator DoGetHunterLeaderboardApi(string accountWalletId, bool force, UnityAction callbackAction) {
        // Counts attempts from zero, so the first pass increments it to 1 and skips the delay. For
        // example, if MAX_RETRY were 3, attempts 1 to 3 would run, with a wait before the second
        // and the third.
        int numRetry = 0;
        bool success = false;


        do {
            // The pre-increment puts the wait only before retries. WaitForSecondsRealtime uses
            // unscaled time, so the delay still elapses when Time.timeScale is zero.
            if (++numRetry > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // A null id becomes empty because Uri.EscapeDataString throws on null; the query then
            // carries an empty id value.
            accountWalletId ??= string.Empty;
            // Percent-encodes the id so reserved characters stay inside the value, e.g. "a b&c"
            // becomes "a%20b%26c".
            string id = Uri.EscapeDataString(accountWalletId);
            // bool.ToString yields "True" or "False", so it is lower-cased to send "true" or
            // "false".
            string url = GetBaseGameServicesUrl() + GET_HUNTER_LEADERBOARD_SERVICE_NAME
                + "?id=" + id
                + "&size=" + MAX_LEADERBOARD
                + "&force=" + force.ToString().ToLowerInvariant();


            // A new request is built on every pass because a UnityWebRequest can be sent only
            // once.
            using var request = UnityWebRequest.Get(url);
            SetRequestHeaders(request);
            LogApiCall(request);
            // Suspends the coroutine until the request completes; request.result is read only
            // after this point.
            yield return request.SendWebRequest();


            // Every handled outcome overwrites the shared field, so after each attempt it holds
            // that attempt's result. Only Success with a usable body sets success.
            switch (request.result) {
                case UnityWebRequest.Result.Success:
                    try {
                        ReadResponseHeaders(request);
                        var response = JsonUtility.FromJson<GetHunterLeaderboardResponse>(request.downloadHandler.text);
                        // A null deserialization is turned into an exception, so the catch records
                        // an Exception result instead of storing null.
                        if (response == null) {
                            throw new Exception("Empty Hunter leaderboard response");
                        }
                        // The code and message are set here and override anything in the body, so
                        // any parsed reply reads as "0" and "Success".
                        response.resultCode = "0";
                        response.resultMessage = "Success";
                        APIHelper.instance.getHunterLeaderboardResponse = response;


                        success = true;
                    }
                    catch (Exception exception) {
                        // Header-reading and parsing failures end up here; success stays false, so
                        // the attempt counts as failed and is retried.
                        APIHelper.instance.getHunterLeaderboardResponse = new GetHunterLeaderboardResponse {
                            resultCode = "1",
                            resultMessage = "Exception [" + exception.Message + "]"
                        };
                    }
                    break;
                // The connection-failure message has no request.error text, unlike the protocol
                // and data-processing cases.
                case UnityWebRequest.Result.ConnectionError:
                    var hunterLeaderboardConnectionPayload = new GetHunterLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "ConnectionError"
                    };
                    APIHelper.instance.getHunterLeaderboardResponse = hunterLeaderboardConnectionPayload;
                    break;
                // HTTP error statuses land here and are retried just like network failures.
                case UnityWebRequest.Result.ProtocolError:
                    var hunterLeaderboardProtocolPayload = new GetHunterLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "ProtocolError [" + request.error + "]"
                    };
                    APIHelper.instance.getHunterLeaderboardResponse = hunterLeaderboardProtocolPayload;
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    var hunterLeaderboardDataPayload = new GetHunterLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "DataProcessingError [" + request.error + "]"
                    };
                    APIHelper.instance.getHunterLeaderboardResponse = hunterLeaderboardDataPayload;
                    break;
            }
            request.Dispose();

            // Stops after a success or when the attempt count reaches MAX_RETRY. The callback
            // fires once either way, and the caller tells the two cases apart by the stored
            // resultCode.
            if (success || numRetry >= APIHelper.MAX_RETRY) {
                if (callbackAction != null) {
                    callbackAction.Invoke();
                }
                break;
            }
        } while (true);
    }

    /// <summary>
    /// Fetches the general leaderboard into getLeaderboardResponse, with the same
    /// retry-and-callback pattern as the hunter fetch but with no force flag.
    /// </summary>
    IEnumerator DoGetLeaderboardApi(string accountWalletId, UnityAction callbackAction) {
        int numRetry = 0;
        bool success = false;


        do {
            if (++numRetry > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The query carries the wallet id as passed and MAX_LEADERBOARD as the size.
            string url = GetBaseGameServicesUrl() + GET_LEADERBOARD_SERVICE_NAME
                + "?accountWalletId=" + accountWalletId
                + "&size=" + MAX_LEADERBOARD;


            using var request = UnityWebRequest.Get(url);
            SetRequestHeaders(request);
            LogApiCall(request);
            yield return request.SendWebRequest();


            // Used only for the failure objects; a parsed reply goes straight to the shared field.
            GetLeaderboardResponse payload = null;
            switch (request.result) {
                case UnityWebRequest.Result.Success:
                    try {
                        var responseText = request.downloadHandler.text;
                        ReadResponseHeaders(request);
                        // If deserialization yields null, setting resultCode on the next line
                        // throws. The catch then stores an Exception result, so the field is not
                        // left null.
                        var response = JsonUtility.FromJson<GetLeaderboardResponse>(responseText);
                        response.resultCode = "0";
                        response.resultMessage = "Success";
                        APIHelper.instance.getLeaderboardResponse = response;
                        success = true;
                    }
                    catch (Exception exception) {
                        // A parse failure leaves success false, so the loop retries until
                        // MAX_RETRY is reached.
                        payload = new GetLeaderboardResponse {
                            resultCode = "1",
                            resultMessage = "Exception [" + exception.Message + "]"
                        };
                        APIHelper.instance.getLeaderboardResponse = payload;
                    }
                    break;
                case UnityWebRequest.Result.ConnectionError:
                    payload = new GetLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "ConnectionError"
                    };
                    APIHelper.instance.getLeaderboardResponse = payload;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    payload = new GetLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "ProtocolError [" + request.error + "]"
                    };
                    APIHelper.instance.getLeaderboardResponse = payload;
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    payload = new GetLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "DataProcessingError [" + request.error + "]"
                    };
                    APIHelper.instance.getLeaderboardResponse = payload;
                    break;
            }
            request.Dispose();

            // Same exit rule as the hunter fetch: a success or an exhausted attempt count ends the
            // loop and runs the callback once.
            if (success || numRetry >= APIHelper.MAX_RETRY) {
                if (callbackAction != null) {
                    callbackAction.Invoke();
                }
                break;
            }
        } while (true);
    }

    /// <summary>
    /// Exchanges an access token for an account session by POSTing a JSON body and stores the reply
    /// in getAccountTokenResponse. Unlike the leaderboard fetches, success needs the server's own
    /// resultCode of "0", so a parsed reply with any other code is retried.
    /// </summary>
    IEnumerator QRLoginApi(string accessToken, UnityAction callbackAction) {
        int numRetry = 0;
        bool success = false;
        // Declared outside the loop, so an identify event captured on any attempt is still
        // available when the loop ends.
        EventRequest eventRequest = null;


        // prepare the json payload
        string jsonString = JsonUtility.ToJson(new SkyMavisQrLoginRequestObj(accessToken));
        // The body is encoded once and reused on every attempt; only the request object is
        // rebuilt.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
        do {
            if (++numRetry > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }


            // A request built with an explicit method has a download handler only if one is
            // assigned, so a buffer is attached to make downloadHandler.text readable.
            using var request = new UnityWebRequest(GetBaseGameServicesUrl() + SKY_MAVIS_QR_AUTH_SERVICE_NAME, "POST");
            request.uploadHandler = new UploadHandlerRaw(bytes);
            request.downloadHandler = new DownloadHandlerBuffer();
            SetRequestHeaders(request);
            LogApiCall(request);
            yield return request.SendWebRequest();


            GetAccountTokenResponse payload = null;
            switch (request.result) {
                case UnityWebRequest.Result.Success:
                    try {
                        var responseText = request.downloadHandler.text;
                        ReadResponseHeaders(request);
                        // The parsed reply is stored as received, keeping the server's resultCode
                        // and message rather than overwriting them.
                        payload = JsonUtility.FromJson<GetAccountTokenResponse>(responseText);
                        APIHelper.instance.getAccountTokenResponse = payload;
                        // When the reply carries an event holder, its data is tagged with this
                        // login's event name and the "root" ref. It is then wrapped as a
                        // one-element EventRequest to be sent after the loop.
                        if (payload != null && payload.eventHolder != null) {
                            IdentifyEvent eventData = payload.eventHolder.data;
                            eventData.Event = "skyMavisQrLogin";
                            eventData.Ref = "root";
                            eventRequest = new EventRequest();
                            eventRequest.events = new List<EventHolder> { payload.eventHolder };
                        }
                        // On a server result of "0", the session helper receives the logged-in
                        // flag, wallet and token. The session id is set only when a session object
                        // came back.
                        if (payload != null && payload.resultCode == "0") {
                            AxieSessionHelper.SetLoggedIn(true);
                            AxieSessionHelper.SetAccountWallet(payload.data);
                            AxieSessionHelper.SetAccessToken(payload.token);
                            if (payload.session != null) {
                                AxieSessionHelper.SetSessionId(payload.session.id);
                            }
                            success = true;
                        }
                    }
                    catch (Exception exception) {
                        // A throw from the session updates also lands here and replaces the stored
                        // reply with an Exception result.
                        payload = new GetAccountTokenResponse {
                            resultCode = "1",
                            resultMessage = "Exception [" + exception.Message + "]"
                        };
                        APIHelper.instance.getAccountTokenResponse = payload;
                    }
                    break;
                case UnityWebRequest.Result.ConnectionError:
                    payload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "ConnectionError"
                    };
                    APIHelper.instance.getAccountTokenResponse = payload;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    payload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "ProtocolError [" + request.error + "]"
                    };
                    APIHelper.instance.getAccountTokenResponse = payload;
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    payload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "DataProcessingError [" + request.error + "]"
                    };
                    APIHelper.instance.getAccountTokenResponse = payload;
                    break;
            }
            request.Dispose();


            if (success || numRetry >= APIHelper.MAX_RETRY) {
                // The callback is handed to SendIdentifyEvent instead of being invoked here only
                // when an event was captured and the tracker value is non-empty. Otherwise it is
                // invoked directly, if one was given.
                if (eventRequest != null && AxieSessionHelper.GetTracker() != null && !AxieSessionHelper.GetTracker().Equals("")) {
                    // send event for conversion
                    APIHelper.SendIdentifyEvent(eventRequest, callbackAction);
                } else if (callbackAction != null) {
                    callbackAction.Invoke();
                }
                break;
            }
        } while (true);
    }

    /// <summary>
    /// Trades an auth code for an account session through a GET request, tagging the identify event
    /// "getTokenAccount". It uses the same session updates, retry rule and event routing as the QR
    /// login.
    /// </summary>
    IEnumerator DoGetTokenAccountApi(string code, UnityAction callbackAction) {
        int numRetry = 0;
        bool success = false;
        EventRequest eventRequest = null;


        do {
            if (++numRetry > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }


            // add redirect uri for native sdk
            string url = GetBaseGameServicesUrl() + GET_TOKEN_ACCOUNT_SERVICE_NAME
                        + "?code=" + code
                        + "&redirectUri=https://www.quest-game.example/auth/callback";


            // The auth code and a fixed redirect URI go in the query string, so this call has no
            // request body.
            using var request = UnityWebRequest.Get(url);
            SetRequestHeaders(request);
            LogApiCall(request);
            yield return request.SendWebRequest();


            switch (request.result) {
                case UnityWebRequest.Result.Success:
                    try {
                        var responseText = request.downloadHandler.text;
                        ReadResponseHeaders(request);
                        // The parsed reply is kept with the server's own resultCode, which decides
                        // success below.
                        var payload = JsonUtility.FromJson<GetAccountTokenResponse>(responseText);
                        APIHelper.instance.getAccountTokenResponse = payload;
                        // Reads eventHolder through the shared field. If the parse yielded null,
                        // this throws, and the catch stores an Exception result.
                        if (APIHelper.instance.getAccountTokenResponse.eventHolder != null) {
                            IdentifyEvent eventData = APIHelper.instance.getAccountTokenResponse.eventHolder.data;
                            eventData.Event = "getTokenAccount";
                            eventData.Ref = "root";
                            eventRequest = new EventRequest();
                            eventRequest.events = new List<EventHolder>();
                            eventRequest.events.Add(APIHelper.instance.getAccountTokenResponse.eventHolder);
                        }
                        // A server code other than "0" leaves success false, so the same code is
                        // exchanged again on the next attempt.
                        if (payload != null && payload.resultCode == "0") {
                            AxieSessionHelper.SetLoggedIn(true);
                            AxieSessionHelper.SetAccountWallet(payload.data);
                            AxieSessionHelper.SetAccessToken(payload.token);
                            if (payload.session != null) {
                                AxieSessionHelper.SetSessionId(payload.session.id);
                            }
                            success = true;
                        }
                    }
                    catch (Exception exception) {
                        var payload = new GetAccountTokenResponse {
                            resultCode = "1",
                            resultMessage = "Exception [" + exception.Message + "]"
                        };
                        APIHelper.instance.getAccountTokenResponse = payload;
                    }
                    break;
                case UnityWebRequest.Result.ConnectionError:
                    var connectionPayload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "ConnectionError"
                    };
                    APIHelper.instance.getAccountTokenResponse = connectionPayload;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    var protocolPayload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "ProtocolError [" + request.error + "]"
                    };
                    APIHelper.instance.getAccountTokenResponse = protocolPayload;
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    var dataPayload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "DataProcessingError [" + request.error + "]"
                    };
                    APIHelper.instance.getAccountTokenResponse = dataPayload;
                    break;
            }
            request.Dispose();

            // The loop ends the same way as the QR login: identify-event routing when a tracker is
            // set, otherwise a direct callback.
            if (success || numRetry >= APIHelper.MAX_RETRY) {
                if (eventRequest != null && AxieSessionHelper.GetTracker() != null && !AxieSessionHelper.GetTracker().Equals("")) {
                    // send event for conversion
                    APIHelper.SendIdentifyEvent(eventRequest, callbackAction);
                } else if (callbackAction != null) {
                    callbackAction.Invoke();
                }
                break;
            }
        } while (true);
    }

    /// <summary>
    /// Fetches the valor leaderboard into getValorLeaderboardResponse, sized by
    /// MAX_VALOR_LEADERBOARD, with the same retry and callback pattern as the other leaderboard
    /// fetches.
    /// </summary>
    IEnumerator DoGetLeaderboardValorApi(string accountWalletId, UnityAction callbackAction) {
        int numRetry = 0;
        bool success = false;


        do {
            if (++numRetry > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            string url = GetBaseGameServicesUrl() + GET_VALOR_LEADERBOARD_SERVICE_NAME
                + "?accountWalletId=" + accountWalletId
                + "&size=" + MAX_VALOR_LEADERBOARD;


            using var request = UnityWebRequest.Get(url);
            SetRequestHeaders(request);
            LogApiCall(request);
            yield return request.SendWebRequest();


            switch (request.result) {
                case UnityWebRequest.Result.Success:
                    try {
                        var responseText = request.downloadHandler.text;
                        ReadResponseHeaders(request);
                        // A null deserialization makes the next line throw, so the catch stores an
                        // Exception result and the attempt is retried.
                        var response = JsonUtility.FromJson<GetValorLeaderboardResponse>(responseText);
                        // The success code and message are forced here, whatever the body said.
                        response.resultCode = "0";
                        response.resultMessage = "Success";
                        APIHelper.instance.getValorLeaderboardResponse = response;
                        success = true;
                    }
                    catch (Exception exception) {
                        APIHelper.instance.getValorLeaderboardResponse = new GetValorLeaderboardResponse {
                            resultCode = "1",
                            resultMessage = "Exception [" + exception.Message + "]"
                        };
                    }
                    break;
                case UnityWebRequest.Result.ConnectionError:
                    var valorLeaderboardConnectionPayload = new GetValorLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "ConnectionError"
                    };
                    APIHelper.instance.getValorLeaderboardResponse = valorLeaderboardConnectionPayload;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    var valorLeaderboardProtocolPayload = new GetValorLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "ProtocolError [" + request.error + "]"
                    };
                    APIHelper.instance.getValorLeaderboardResponse = valorLeaderboardProtocolPayload;
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    var valorLeaderboardDataPayload = new GetValorLeaderboardResponse {
                        resultCode = "1",
                        resultMessage = "DataProcessingError [" + request.error + "]"
                    };
                    APIHelper.instance.getValorLeaderboardResponse = valorLeaderboardDataPayload;
                    break;
            }
            request.Dispose();

            // The callback runs once, after a success or after the final allowed attempt.
            if (success || numRetry >= APIHelper.MAX_RETRY) {
                if (callbackAction != null) {
                    callbackAction.Invoke();
                }
                break;
            }
        } while (true);
    }

    /// <summary>
    /// Exchanges an id token for an account session by POSTing a JSON body, with its own request
    /// object, service name and event name. The retry rule, session updates and event routing match
    /// the QR login.
    /// </summary>
    IEnumerator WaypointLoginApi(string idToken, UnityAction callbackAction) {
        int numRetry = 0;
        bool success = false;
        EventRequest eventRequest = null;


        // prepare the json payload
        string jsonString = JsonUtility.ToJson(new WaypointLoginRequestObj(idToken));
        // Encoded once and reused for every attempt.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
        do {
            if (++numRetry > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }


            // A buffer download handler is attached so the reply text can be read after the send.
            using var request = new UnityWebRequest(GetBaseGameServicesUrl() + WAYPOINT_AUTH_SERVICE_NAME, "POST");
            request.uploadHandler = new UploadHandlerRaw(bytes);
            request.downloadHandler = new DownloadHandlerBuffer();
            SetRequestHeaders(request);
            LogApiCall(request);
            yield return request.SendWebRequest();


            switch (request.result) {
                case UnityWebRequest.Result.Success:
                    try {
                        var responseText = request.downloadHandler.text;
                        ReadResponseHeaders(request);
                        var payload = JsonUtility.FromJson<GetAccountTokenResponse>(responseText);
                        APIHelper.instance.getAccountTokenResponse = payload;
                        // Reads eventHolder through the shared field. A null parse throws here and
                        // falls into the catch, which records an Exception result.
                        if (APIHelper.instance.getAccountTokenResponse.eventHolder != null) {
                            IdentifyEvent eventData = APIHelper.instance.getAccountTokenResponse.eventHolder.data;
                            eventData.Event = "waypointLogin";
                            eventData.Ref = "root";
                            eventRequest = new EventRequest();
                            eventRequest.events = new List<EventHolder>();
                            eventRequest.events.Add(APIHelper.instance.getAccountTokenResponse.eventHolder);
                        }
                        // A reply with no resultCode fails this check, so it counts as a failure
                        // and is retried like any code other than "0".
                        if (payload != null && payload.resultCode != null && (payload.resultCode.Equals("0"))) {
                            AxieSessionHelper.SetLoggedIn(true);
                            AxieSessionHelper.SetAccountWallet(payload.data);
                            AxieSessionHelper.SetAccessToken(payload.token);
                            if (payload.session != null) {
                                AxieSessionHelper.SetSessionId(payload.session.id);
                            }
                            success = true;
                        }
                    }
                    catch (Exception exception) {
                        var payload = new GetAccountTokenResponse {
                            resultCode = "1",
                            resultMessage = "Exception [" + exception.Message + "]"
                        };
                        APIHelper.instance.getAccountTokenResponse = payload;
                    }
                    break;
                case UnityWebRequest.Result.ConnectionError:
                    var connectionPayload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "ConnectionError"
                    };
                    APIHelper.instance.getAccountTokenResponse = connectionPayload;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    var protocolPayload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "ProtocolError [" + request.error + "]"
                    };
                    APIHelper.instance.getAccountTokenResponse = protocolPayload;
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    var dataPayload = new GetAccountTokenResponse {
                        resultCode = "1",
                        resultMessage = "DataProcessingError [" + request.error + "]"
                    };
                    APIHelper.instance.getAccountTokenResponse = dataPayload;
                    break;
            }
            request.Dispose();

            if (success || numRetry >= APIHelper.MAX_RETRY) {
                // Only a captured event together with a non-empty tracker routes the callback
                // through SendIdentifyEvent; otherwise the callback is invoked here, if present.
                if (eventRequest != null && AxieSessionHelper.GetTracker() != null && !AxieSessionHelper.GetTracker().Equals("")) {
                    // send event for conversion
                    APIHelper.SendIdentifyEvent(eventRequest, callbackAction);
                } else if (callbackAction != null) {
                    callbackAction.Invoke();
                }
                break;
            }
        } while (true);
    }

}
