/*
 * Coroutines on the partial APIHelper call two game-services endpoints with UnityWebRequest. They
 * do not return results; they write them into fields on the shared APIHelper.instance.
 * CallListSettings is a GET that retries up to MAX_RETRY attempts and stores client and formula
 * settings once a response parses. CallSessionCheckRequest is a single POST carrying the access
 * token, with no retry. Each failure is turned into a response object with resultCode "1", and the
 * optional callback runs once at the end, so callers should read the instance fields inside that
 * callback. The serializable classes below are JsonUtility request and response shapes for wallet
 * and mobile login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SkyMavis.AxieMixer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public partial class APIHelper : MonoBehaviour
{
    /// <summary>
    /// The loop ends only through the break after the success-or-exhausted check. For example, with
    /// MAX_RETRY of 3 there are three attempts, and the delay runs before the second and third.
    /// </summary>
    IEnumerator CallListSettings(UnityAction callbackAction)
    {
        var retryCount = 0;
        var requestSucceeded = false;

        while (true)
        {
            // The counter is incremented before the delay check, so the first attempt is sent
            // immediately.
            retryCount++;

            // wait 3 seconds after the first failed attempt
            if (retryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var request = UnityWebRequest.Get(this.GetBaseGameServicesUrl() + LIST_SETTINGS_SERVICE_NAME))
            {
                SetRequestHeaders(request);

                LogApiCall(request);

                // Each attempt is capped at 20 seconds, so the worst-case total is roughly
                // MAX_RETRY times 20 seconds plus the delays between attempts.
                request.timeout = 20;

                yield return request.SendWebRequest();

                // Only the failure branches fill callResult; the success path publishes the parsed
                // object directly.
                ListSettingsResponse callResult = null;

                switch (request.result)
                {
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var responseText = request.downloadHandler.text;

                            ReadResponseHeaders(request);

                            var result = JsonUtility.FromJson<ListSettingsResponse>(responseText);
                            // The code is forced to "0" here, replacing whatever resultCode the
                            // body carried.
                            result.resultCode = "0";
                            result.resultMessage = "Success";
                            APIHelper.instance.listSettingsResponse = result;
                            // If a store call below throws, loadCount has already been
                            // incremented, and the catch replaces this success response with an
                            // exception response.
                            APIHelper.instance.loadCount = APIHelper.instance.loadCount + 1;

                            this.StoreClientSettings(result.data.listClientSettings);
                            this.StoreFormulaSettings(result.data.listFormulaFactors);

                            // The flag is set only after both stores complete, so a throw in
                            // either one leads to another attempt.
                            requestSucceeded = true;
                        }
                        catch (Exception e)
                        {
                            callResult = new ListSettingsResponse();
                            callResult.resultCode = "1";
                            callResult.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.listSettingsResponse = callResult;
                        }

                        break;

                    case UnityWebRequest.Result.ConnectionError:
                        callResult = new ListSettingsResponse();
                        callResult.resultCode = "1";
                        callResult.resultMessage = "ConnectionError [" + request.error + "]";
                        APIHelper.instance.listSettingsResponse = callResult;

                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        callResult = new ListSettingsResponse();
                        callResult.resultCode = "1";
                        callResult.resultMessage = "ProtocolError [" + request.error + "]";
                        APIHelper.instance.listSettingsResponse = callResult;

                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        callResult = new ListSettingsResponse();
                        callResult.resultCode = "1";
                        callResult.resultMessage = "DataProcessingError [" + request.error + "]";
                        APIHelper.instance.listSettingsResponse = callResult;

                        break;
                }
            }

            // After the final failed attempt, listSettingsResponse holds that attempt's error, and
            // the callback still runs.
            if (requestSucceeded || retryCount >= APIHelper.MAX_RETRY)
            {
                if (callbackAction != null)
                {
                    callbackAction();
                }

                break;
            }
        }

        yield break;
    }

    /// <summary>
    /// This is a single attempt with no explicit timeout, and the callback runs whatever the
    /// outcome.
    /// </summary>
    IEnumerator CallSessionCheckRequest(UnityAction callbackAction)
    {
        // The access token is sent in the JSON body, not in a header.
        var content = JsonUtility.ToJson(new SessionCheckRequestObj(AxieSessionHelper.GetAccessToken()));

        using (var request = new UnityWebRequest(this.GetBaseGameServicesUrl() + SESSION_CHECK_SERVICE_NAME, "POST"))
        {
            var rawData = System.Text.Encoding.UTF8.GetBytes(content);

            request.uploadHandler = new UploadHandlerRaw(rawData);
            // A UnityWebRequest built from a URL and method has no handlers of its own, so both
            // are attached here; without the download handler, downloadHandler.text would be
            // unavailable.
            request.downloadHandler = new DownloadHandlerBuffer();

            SetRequestHeaders(request);

            LogApiCall(request);

            yield return request.SendWebRequest();

            SessionCheckResponseObj callResult = null;

            switch (request.result)
            {
                case UnityWebRequest.Result.Success:
                    try
                    {
                        var responseText = request.downloadHandler.text;

                        ReadResponseHeaders(request);

                        // Unlike list settings, resultCode and resultMessage are left exactly as
                        // the server JSON sets them.
                        var result = JsonUtility.FromJson<SessionCheckResponseObj>(responseText);
                        APIHelper.instance.sessionCheckResponse = result;
                    }
                    catch (Exception e)
                    {
                        callResult = new SessionCheckResponseObj();
                        callResult.resultCode = "1";
                        callResult.resultMessage = "Exception [" + e.Message + "]";
                        APIHelper.instance.sessionCheckResponse = callResult;
                    }

                    break;

                case UnityWebRequest.Result.ConnectionError:
                    callResult = new SessionCheckResponseObj();
                    callResult.resultCode = "1";
                    // This branch leaves request.error out of the message, unlike the other
                    // failure branches.
                    callResult.resultMessage = "ConnectionError";
                    APIHelper.instance.sessionCheckResponse = callResult;

                    break;

                case UnityWebRequest.Result.ProtocolError:
                    callResult = new SessionCheckResponseObj();
                    callResult.resultCode = "1";
                    callResult.resultMessage = "ProtocolError [" + request.error + "]";
                    APIHelper.instance.sessionCheckResponse = callResult;

                    break;

                case UnityWebRequest.Result.DataProcessingError:
                    callResult = new SessionCheckResponseObj();
                    callResult.resultCode = "1";
                    callResult.resultMessage = "DataProcessingError [" + request.error + "]";
                    APIHelper.instance.sessionCheckResponse = callResult;

                    break;
            }
        }

        // The callback runs after the request has been disposed, so it can rely only on
        // sessionCheckResponse.
        if (callbackAction != null)
        {
            callbackAction();
        }

        yield break;
    }
}

/// <summary>
/// Public fields and [Serializable] are what JsonUtility needs to include these values when
/// serializing.
/// </summary>
[Serializable]
public class WalletLoginChallengeRequestObj
{
    public string roninAddress;
    public string requestUrl;
    public string redirect;

    public WalletLoginChallengeRequestObj(string roninAddress, string requestUrl, string redirect)
    {
        this.roninAddress = roninAddress;
        this.requestUrl = requestUrl;
        this.redirect = redirect;
    }
}

/// <summary>
/// Besides resultCode and resultMessage, this holds the challenge fields: nonce, message, domain,
/// uri, chainId and the issue and expiry times. issuedAt and expirationTime stay strings, as JSON
/// gives them.
/// </summary>
[Serializable]
public class WalletLoginChallengeResponseObj
{
    public string resultCode;
    public string resultMessage;

    public string roninAddress;
    public string nonce;
    public string message;
    public string redirect;
    public string domain;
    public string uri;
    public int chainId;
    public string issuedAt;
    public string expirationTime;

    public WalletLoginChallengeResponseObj()
    {
    }
}

/// <summary>
/// This pairs the address and message with a signature over that message.
/// </summary>
[Serializable]
public class WalletLoginCompleteRequestObj
{
    public string roninAddress;
    public string message;
    public string signature;

    public WalletLoginCompleteRequestObj(string roninAddress, string message, string signature)
    {
        this.roninAddress = roninAddress;
        this.message = message;
        this.signature = signature;
    }
}

[Serializable]
public class MobileWalletLoginStartRequestObj
{
    public string state;

    public MobileWalletLoginStartRequestObj(string state)
    {
        this.state = state;
    }
}

/// <summary>
/// expiresAt is a long, unlike the string times in the wallet challenge, so any unit conversion is
/// left to the consumer.
/// </summary>
[Serializable]
public class MobileWalletLoginStartResponseObj
{
    public string resultCode;
    public string resultMessage;
    public string sessionId;
    public string pollToken;
    public string launchUrl;
    public long expiresAt;

    public MobileWalletLoginStartResponseObj()
    {
    }
}

/// <summary>
/// This uses the same sessionId and pollToken field names as the start response.
/// </summary>
[Serializable]
public class MobileWalletLoginPollRequestObj
{
    public string sessionId;
    public string pollToken;

    public MobileWalletLoginPollRequestObj(string sessionId, string pollToken)
    {
        this.sessionId = sessionId;
        this.pollToken = pollToken;
    }
}

/// <summary>
/// status holds the poll state as a raw string, and accountTokenId with expiresAt come alongside
/// it.
/// </summary>
[Serializable]
public class MobileWalletLoginPollResponseObj
{
    public string resultCode;
    public string resultMessage;
    public string status;
    public string accountTokenId;
    public long expiresAt;

    public MobileWalletLoginPollResponseObj()
    {
    }
}
