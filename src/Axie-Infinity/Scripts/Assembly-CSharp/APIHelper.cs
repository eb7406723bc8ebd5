/*
 * Runs retrying GET requests against the game-services base URL as Unity coroutines. One resolves
 * an account from an access token and fills the session, one loads the bulk data set with optional
 * progress reporting, and the rest fetch leaderboards and an account's PvP info. Each coroutine
 * makes up to MAX_RETRY attempts, waiting API_RETRY_DELAY_SECONDS of real time between them. Each
 * attempt sets headers and logs through SetRequestHeaders and LogApiCall, and reads the response
 * headers on success. Results are not returned: they are stored on fields of APIHelper.instance
 * with resultCode "0" for success, or "1" plus a resultMessage for failure, so a caller reads that
 * field from its callbackAction. Each attempt overwrites the field, so after a failed run it holds
 * the last attempt's error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

public partial class APIHelper : MonoBehaviour
{
    /// <summary>
    /// Resolves the account behind accessToken. When the server answers with resultCode "0", it
    /// marks the session logged in and stores the wallet, token and session id through
    /// AxieSessionHelper. Only a server resultCode of "0" counts as success here, so a response
    /// that parses but carries any other code is retried like a network failure. After the loop the
    /// callback is either called directly or handed to SendIdentifyEvent.
    /// </summary>
    private IEnumerator GetAccountTokenCoroutine(string accessToken, UnityAction callbackAction) {
        int i = 0;
        bool success = false; 
        // Declared outside the loop so that an identify event built on one attempt survives later
        // attempts. If an earlier attempt carried an eventHolder and a later one fails, that
        // earlier event is still sent after the loop.
        EventRequest eventRequest = null;
        while(i < MAX_RETRY) {
            // There is no wait before the first attempt, and each retry waits in real time, so a
            // zero Time.timeScale does not stall it. For example, if MAX_RETRY is 3, attempts run
            // at i = 0, 1 and 2 with two delays in between.
            if(i > 0) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The request is disposed at the end of this using block on every attempt, so the body
            // text, headers and error must all be read inside it.
            using (UnityWebRequest GetRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ACCOUNT_BY_ACCESS_TOKEN_SERVICE_NAME + "?accessToken=" + accessToken)) {
                SetRequestHeaders(GetRequest);
                LogApiCall(GetRequest);

                // Suspends the coroutine until the request finishes; GetRequest.result is only
                // meaningful after this yield.
                yield return GetRequest.SendWebRequest();

                GetAccountTokenResponse getAccountTokenResponse = null;
                // Every failure branch replaces the stored response with a fresh object carrying
                // resultCode "1", so callers can detect failure without inspecting the HTTP
                // result.
                switch (GetRequest.result)
                    {
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseBodyResult = GetRequest.downloadHandler.text;

                            // Headers are read before parsing, so they are processed even if the
                            // body then fails to deserialize.
                            ReadResponseHeaders(GetRequest);

                            getAccountTokenResponse = JsonUtility.FromJson<GetAccountTokenResponse>(responseBodyResult);
                            // Stored before the resultCode check, so the field holds the parsed
                            // server answer even when that answer reports a non-zero code and the
                            // attempt is retried.
                            APIHelper.instance.getAccountTokenResponse = getAccountTokenResponse;

                            if(APIHelper.instance.getAccountTokenResponse.eventHolder != null) {
                                IdentifyEvent identifyEvent = APIHelper.instance.getAccountTokenResponse.eventHolder.data;
                                identifyEvent.Event = "getAccountByAccessToken";
                                identifyEvent.Ref = "root";

                                eventRequest = new EventRequest();
                                eventRequest.events = new List<EventHolder>();
                                eventRequest.events.Add(APIHelper.instance.getAccountTokenResponse.eventHolder);
                            }

                            // The null checks cover a partial body. Equals("0") is an ordinal
                            // string comparison, so values such as "00" or " 0" do not count as
                            // success.
                            if(getAccountTokenResponse != null && getAccountTokenResponse.resultCode != null && getAccountTokenResponse.resultCode.Equals("0")) {
                                AxieSessionHelper.SetLoggedIn(true);
                                AxieSessionHelper.SetAccountWallet(getAccountTokenResponse.data);
                                AxieSessionHelper.SetAccessToken(getAccountTokenResponse.token);
                                // The session id is optional: without a session object, no session
                                // id is set on this pass.
                                if(getAccountTokenResponse.session != null) {
                                    AxieSessionHelper.SetSessionId(getAccountTokenResponse.session.id);
                                }

                                // success is set last in the try block, so an exception anywhere
                                // above it leaves the attempt counted as failed.
                                success = true;
                            }
                        } catch(Exception e) {
                            getAccountTokenResponse = new GetAccountTokenResponse();
                            getAccountTokenResponse.resultCode = "1";
                            getAccountTokenResponse.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.getAccountTokenResponse = getAccountTokenResponse;
                        }
                        break;
                    // ConnectionError keeps no detail from GetRequest.error, while the protocol
                    // and data-processing branches append it in brackets.
                    case UnityWebRequest.Result.ConnectionError:
                        getAccountTokenResponse = new GetAccountTokenResponse();
                        getAccountTokenResponse.resultCode = "1";
                        getAccountTokenResponse.resultMessage = "ConnectionError";
                        APIHelper.instance.getAccountTokenResponse = getAccountTokenResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getAccountTokenResponse = new GetAccountTokenResponse();
                        getAccountTokenResponse.resultCode = "1";
                        getAccountTokenResponse.resultMessage = "ProtocolError [" + GetRequest.error + "]";
                        APIHelper.instance.getAccountTokenResponse = getAccountTokenResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getAccountTokenResponse = new GetAccountTokenResponse();
                        getAccountTokenResponse.resultCode = "1";
                        getAccountTokenResponse.resultMessage = "DataProcessingError [" + GetRequest.error + "]";
                        APIHelper.instance.getAccountTokenResponse = getAccountTokenResponse;
                        break;
                }
            }

            // Success ends the loop at once; otherwise i is incremented and the next pass waits
            // before retrying.
            if(success) {
                break;
            }

            i++;
        }

        // An identify event is sent only when one was built and a non-empty tracker is set, and in
        // that case the callback is passed to SendIdentifyEvent instead of being called here.
        // Otherwise the callback is called directly, even after all attempts failed, so it must
        // check getAccountTokenResponse itself.
        if(eventRequest != null && AxieSessionHelper.GetTracker() != null && !AxieSessionHelper.GetTracker().Equals("")) {
            APIHelper.SendIdentifyEvent(eventRequest, callbackAction);
        }
        else if (callbackAction != null) {
            callbackAction();
        }
    }

    /// <summary>
    /// Fetches the airdrop leaderboard for a wallet and stores it as a GetValorLeaderboardResponse.
    /// It asks for MAX_AIRDROP_LEADERBOARD entries, unlike the MAX_LEADERBOARD size that the other
    /// leaderboards use.
    /// </summary>
    private IEnumerator GetAirdropLeaderboardCoroutine(string accountWalletId, UnityAction callbackAction) {
        int i = 0;
        bool success = false;

        while (i < MAX_RETRY)
        {
            if (i > 0)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The wallet id and size are appended as given to the query string of the airdrop
            // leaderboard service.
            using (UnityWebRequest GetRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_AIRDROP_LEADERBOARD_SERVICE_NAME + "?accountWalletId=" + accountWalletId + "&size=" + MAX_AIRDROP_LEADERBOARD))
            {
                SetRequestHeaders(GetRequest);
                LogApiCall(GetRequest);

                yield return GetRequest.SendWebRequest();

                GetValorLeaderboardResponse getAirdropLeaderboardResponse = null;
                switch (GetRequest.result)
                {
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string responseBodyResult = GetRequest.downloadHandler.text;

                            ReadResponseHeaders(GetRequest);

                            getAirdropLeaderboardResponse = JsonUtility.FromJson<GetValorLeaderboardResponse>(responseBodyResult);
                            // Any body that parses is treated as success: resultCode and
                            // resultMessage are set locally and overwrite whatever the body
                            // contained.
                            getAirdropLeaderboardResponse.resultCode = "0";
                            getAirdropLeaderboardResponse.resultMessage = "Success";
                            APIHelper.instance.getAirdropLeaderboardResponse = getAirdropLeaderboardResponse;

                            success = true;
                        }
                        catch (Exception e)
                        {
                            getAirdropLeaderboardResponse = new GetValorLeaderboardResponse();
                            getAirdropLeaderboardResponse.resultCode = "1";
                            getAirdropLeaderboardResponse.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.getAirdropLeaderboardResponse = getAirdropLeaderboardResponse;
                        }
                        break;
                    case UnityWebRequest.Result.ConnectionError:
                        getAirdropLeaderboardResponse = new GetValorLeaderboardResponse();
                        getAirdropLeaderboardResponse.resultCode = "1";
                        getAirdropLeaderboardResponse.resultMessage = "ConnectionError";
                        APIHelper.instance.getAirdropLeaderboardResponse = getAirdropLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getAirdropLeaderboardResponse = new GetValorLeaderboardResponse();
                        getAirdropLeaderboardResponse.resultCode = "1";
                        getAirdropLeaderboardResponse.resultMessage = "ProtocolError [" + GetRequest.error + "]";
                        APIHelper.instance.getAirdropLeaderboardResponse = getAirdropLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getAirdropLeaderboardResponse = new GetValorLeaderboardResponse();
                        getAirdropLeaderboardResponse.resultCode = "1";
                        getAirdropLeaderboardResponse.resultMessage = "DataProcessingError [" + GetRequest.error + "]";
                        APIHelper.instance.getAirdropLeaderboardResponse = getAirdropLeaderboardResponse;
                        break;
                }
            }

            if (success)
            {
                break;
            }

            i++;
        }

        // Runs after the loop whether the last attempt succeeded or not; callers tell the two
        // cases apart by resultCode on getAirdropLeaderboardResponse.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Downloads the bulk payload from the GET_ALL service into getAllResponse and, on success,
    /// increments loadCount. Unlike the other coroutines, it polls the request instead of yielding
    /// on it, so callbackProgress can receive downloadProgress while the body arrives.
    /// </summary>
    private IEnumerator LoadCoroutine(UnityAction<float> callbackProgress, UnityAction callbackAction) {
        int i = 0;
        bool success = false;
        while(i < MAX_RETRY) {
            if(i > 0) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (UnityWebRequest GetRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ALL_SERVICE_NAME)) {
                SetRequestHeaders(GetRequest);
                LogApiCall(GetRequest);

                // Not yielded: this only starts the operation, and the loop below waits on isDone.
                GetRequest.SendWebRequest();

                // With a progress callback, the loop reports every frame with values rising from 0
                // toward 1. Without one, it checks every 0.2 seconds of scaled game time, so,
                // unlike the retry delay, this wait slows or stops with Time.timeScale.
                while (!(GetRequest.isDone))
                {
                    if(callbackProgress != null) {
                        callbackProgress(GetRequest.downloadProgress);
                        yield return null;
                    }
                    else {
                        yield return new WaitForSeconds(0.2f);
                    }
                }

                GetAllResponse getAllResponse = null;
                switch(GetRequest.result)
                    {
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseBodyResult = GetRequest.downloadHandler.text;
                            
                            ReadResponseHeaders(GetRequest);

                            getAllResponse = JsonUtility.FromJson<GetAllResponse>(responseBodyResult);
                            getAllResponse.resultCode = "0";
                            getAllResponse.resultMessage = "Success";
                            APIHelper.instance.getAllResponse = getAllResponse;
                            // loadCount rises only after a response has parsed, once per
                            // successful call, so it counts completed loads rather than attempts.
                            APIHelper.instance.loadCount = APIHelper.instance.loadCount + 1;

                            success = true;
                        } catch(Exception e) {
                            getAllResponse = new GetAllResponse();
                            getAllResponse.resultCode = "1";
                            getAllResponse.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.getAllResponse = getAllResponse;
                        }
                        break;
                    case UnityWebRequest.Result.ConnectionError:
                        getAllResponse = new GetAllResponse();
                        getAllResponse.resultCode = "1";
                        getAllResponse.resultMessage = "ConnectionError";
                        APIHelper.instance.getAllResponse = getAllResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getAllResponse = new GetAllResponse();
                        getAllResponse.resultCode = "1";
                        getAllResponse.resultMessage = "ProtocolError [" + GetRequest.error + "]";
                        APIHelper.instance.getAllResponse = getAllResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getAllResponse = new GetAllResponse();
                        getAllResponse.resultCode = "1";
                        getAllResponse.resultMessage = "DataProcessingError [" + GetRequest.error + "]";
                        APIHelper.instance.getAllResponse = getAllResponse;
                        break;
                }
            }

            if(success) {
                break;
            }

            i++;
        }

        // Called once after the loop; a failed load leaves loadCount unchanged and getAllResponse
        // holding the last error.
        if(callbackAction != null) {
            callbackAction();
        }
    }

    /// <summary>
    /// Fetches the arena leaderboard around a wallet with MAX_LEADERBOARD entries. Unlike the
    /// account, airdrop and load coroutines, it invokes the callback inside the loop rather than
    /// after it.
    /// </summary>
    private IEnumerator GetArenaLeaderboardCoroutine(string accountWalletId, UnityAction callbackAction) {
        int i = 0;
        bool success = false;

        while (i < MAX_RETRY)
        {
            if (i > 0)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Arena sends the wallet as accountWalletId, while dojo and explore send it as id.
            using (UnityWebRequest GetRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ARENA_LEADERBOARD_SERVICE_NAME + "?accountWalletId=" + accountWalletId + "&size=" + MAX_LEADERBOARD))
            {
                SetRequestHeaders(GetRequest);
                LogApiCall(GetRequest);

                yield return GetRequest.SendWebRequest();

                GetArenaLeaderboardResponse getArenaLeaderboardResponse = null;
                switch (GetRequest.result)
                {
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string responseBodyResult = GetRequest.downloadHandler.text;

                            ReadResponseHeaders(GetRequest);

                            getArenaLeaderboardResponse = JsonUtility.FromJson<GetArenaLeaderboardResponse>(responseBodyResult);
                            getArenaLeaderboardResponse.resultCode = "0";
                            getArenaLeaderboardResponse.resultMessage = "Success";
                            APIHelper.instance.getArenaLeaderboardResponse = getArenaLeaderboardResponse;

                            success = true;
                        }
                        catch (Exception e)
                        {
                            getArenaLeaderboardResponse = new GetArenaLeaderboardResponse();
                            getArenaLeaderboardResponse.resultCode = "1";
                            getArenaLeaderboardResponse.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.getArenaLeaderboardResponse = getArenaLeaderboardResponse;
                        }
                        break;
                    case UnityWebRequest.Result.ConnectionError:
                        getArenaLeaderboardResponse = new GetArenaLeaderboardResponse();
                        getArenaLeaderboardResponse.resultCode = "1";
                        getArenaLeaderboardResponse.resultMessage = "ConnectionError";
                        APIHelper.instance.getArenaLeaderboardResponse = getArenaLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getArenaLeaderboardResponse = new GetArenaLeaderboardResponse();
                        getArenaLeaderboardResponse.resultCode = "1";
                        getArenaLeaderboardResponse.resultMessage = "ProtocolError [" + GetRequest.error + "]";
                        APIHelper.instance.getArenaLeaderboardResponse = getArenaLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getArenaLeaderboardResponse = new GetArenaLeaderboardResponse();
                        getArenaLeaderboardResponse.resultCode = "1";
                        getArenaLeaderboardResponse.resultMessage = "DataProcessingError [" + GetRequest.error + "]";
                        APIHelper.instance.getArenaLeaderboardResponse = getArenaLeaderboardResponse;
                        break;
                }
            }

            // Fires on success or on the final attempt. For example, if MAX_RETRY is 3 and
            // attempts i = 0 and 1 fail, the callback is invoked after attempt i = 2, whatever its
            // result. If MAX_RETRY is 0 or less, the loop never runs and the callback is never
            // invoked, unlike in the coroutines that call it after the loop.
            if (success || i + 1 >= MAX_RETRY)
            {
                if (callbackAction != null)
                {
                    callbackAction.Invoke();
                }
                break;
            }
            i++;
        }
    }

    /// <summary>
    /// Same flow as the arena leaderboard, but the wallet is sent as the id query parameter and the
    /// result goes to getDojoLeaderboardResponse.
    /// </summary>
    private IEnumerator GetDojoLeaderboardCoroutine(string accountWalletId, UnityAction callbackAction) {
        int i = 0;
        bool success = false;

        while (i < MAX_RETRY)
        {
            if (i > 0)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (UnityWebRequest GetRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_DOJO_LEADERBOARD_SERVICE_NAME + "?id=" + accountWalletId + "&size=" + MAX_LEADERBOARD))
            {
                SetRequestHeaders(GetRequest);
                LogApiCall(GetRequest);

                yield return GetRequest.SendWebRequest();

                GetDojoLeaderboardResponse getDojoLeaderboardResponse = null;
                switch (GetRequest.result)
                {
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string responseBodyResult = GetRequest.downloadHandler.text;

                            ReadResponseHeaders(GetRequest);

                            getDojoLeaderboardResponse = JsonUtility.FromJson<GetDojoLeaderboardResponse>(responseBodyResult);
                            getDojoLeaderboardResponse.resultCode = "0";
                            getDojoLeaderboardResponse.resultMessage = "Success";
                            APIHelper.instance.getDojoLeaderboardResponse = getDojoLeaderboardResponse;

                            success = true;
                        }
                        catch (Exception e)
                        {
                            getDojoLeaderboardResponse = new GetDojoLeaderboardResponse();
                            getDojoLeaderboardResponse.resultCode = "1";
                            getDojoLeaderboardResponse.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.getDojoLeaderboardResponse = getDojoLeaderboardResponse;
                        }
                        break;
                    case UnityWebRequest.Result.ConnectionError:
                        getDojoLeaderboardResponse = new GetDojoLeaderboardResponse();
                        getDojoLeaderboardResponse.resultCode = "1";
                        getDojoLeaderboardResponse.resultMessage = "ConnectionError";
                        APIHelper.instance.getDojoLeaderboardResponse = getDojoLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getDojoLeaderboardResponse = new GetDojoLeaderboardResponse();
                        getDojoLeaderboardResponse.resultCode = "1";
                        getDojoLeaderboardResponse.resultMessage = "ProtocolError [" + GetRequest.error + "]";
                        APIHelper.instance.getDojoLeaderboardResponse = getDojoLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getDojoLeaderboardResponse = new GetDojoLeaderboardResponse();
                        getDojoLeaderboardResponse.resultCode = "1";
                        getDojoLeaderboardResponse.resultMessage = "DataProcessingError [" + GetRequest.error + "]";
                        APIHelper.instance.getDojoLeaderboardResponse = getDojoLeaderboardResponse;
                        break;
                }
            }

            // Invokes the callback exactly once when the loop runs, either on success or on the
            // last attempt with whatever result that attempt stored.
            if (success || i + 1 >= MAX_RETRY)
            {
                if (callbackAction != null)
                {
                    callbackAction.Invoke();
                }
                break;
            }
            i++;
        }
    }

    /// <summary>
    /// Same flow as the dojo leaderboard, with the wallet sent as id and the result stored in
    /// getExploreLeaderboardResponse.
    /// </summary>
    private IEnumerator GetExploreLeaderboardCoroutine(string accountWalletId, UnityAction callbackAction) {
        int i = 0;
        bool success = false;

        while (i < MAX_RETRY)
        {
            if (i > 0)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (UnityWebRequest GetRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_EXPLORE_LEADERBOARD_SERVICE_NAME + "?id=" + accountWalletId + "&size=" + MAX_LEADERBOARD))
            {
                SetRequestHeaders(GetRequest);
                LogApiCall(GetRequest);

                yield return GetRequest.SendWebRequest();

                GetExploreLeaderboardResponse getExploreLeaderboardResponse = null;
                switch (GetRequest.result)
                {
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string responseBodyResult = GetRequest.downloadHandler.text;

                            ReadResponseHeaders(GetRequest);

                            getExploreLeaderboardResponse = JsonUtility.FromJson<GetExploreLeaderboardResponse>(responseBodyResult);
                            getExploreLeaderboardResponse.resultCode = "0";
                            getExploreLeaderboardResponse.resultMessage = "Success";
                            APIHelper.instance.getExploreLeaderboardResponse = getExploreLeaderboardResponse;

                            success = true;
                        }
                        catch (Exception e)
                        {
                            getExploreLeaderboardResponse = new GetExploreLeaderboardResponse();
                            getExploreLeaderboardResponse.resultCode = "1";
                            getExploreLeaderboardResponse.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.getExploreLeaderboardResponse = getExploreLeaderboardResponse;
                        }
                        break;
                    case UnityWebRequest.Result.ConnectionError:
                        getExploreLeaderboardResponse = new GetExploreLeaderboardResponse();
                        getExploreLeaderboardResponse.resultCode = "1";
                        getExploreLeaderboardResponse.resultMessage = "ConnectionError";
                        APIHelper.instance.getExploreLeaderboardResponse = getExploreLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getExploreLeaderboardResponse = new GetExploreLeaderboardResponse();
                        getExploreLeaderboardResponse.resultCode = "1";
                        getExploreLeaderboardResponse.resultMessage = "ProtocolError [" + GetRequest.error + "]";
                        APIHelper.instance.getExploreLeaderboardResponse = getExploreLeaderboardResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getExploreLeaderboardResponse = new GetExploreLeaderboardResponse();
                        getExploreLeaderboardResponse.resultCode = "1";
                        getExploreLeaderboardResponse.resultMessage = "DataProcessingError [" + GetRequest.error + "]";
                        APIHelper.instance.getExploreLeaderboardResponse = getExploreLeaderboardResponse;
                        break;
                }
            }

            // As with dojo and arena, the callback fires on success or on the final attempt, then
            // the loop ends.
            if (success || i + 1 >= MAX_RETRY)
            {
                if (callbackAction != null)
                {
                    callbackAction.Invoke();
                }
                break;
            }
            i++;
        }
    }

    /// <summary>
    /// Fetches PvP info for one wallet, passing force through as a query flag, and on success may
    /// start loading a sprite from the returned versusApexGraphUrl. The callback runs once, after
    /// the loop.
    /// </summary>
    private IEnumerator GetAccountPvpInfoCoroutine(string accountWalletId, bool force, UnityAction callbackAction) {
        int i = 0;
        bool success = false;

        while (i < MAX_RETRY)
        {
            if (i > 0)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The wallet id is a path segment. force is concatenated as a C# bool, so the query
            // reads force=True or force=False.
            using (UnityWebRequest GetRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ACCOUNT_PVP_INFO_SERVICE_NAME + "/" + accountWalletId + "?force=" + force))
            {
                SetRequestHeaders(GetRequest);
                LogApiCall(GetRequest);

                yield return GetRequest.SendWebRequest();

                GetAccountPvpInfoResponse getAccountPvpInfoResponse = null;
                switch (GetRequest.result)
                {
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            string responseBodyResult = GetRequest.downloadHandler.text;

                            ReadResponseHeaders(GetRequest);

                            getAccountPvpInfoResponse = JsonUtility.FromJson<GetAccountPvpInfoResponse>(responseBodyResult);
                            getAccountPvpInfoResponse.resultCode = "0";
                            getAccountPvpInfoResponse.resultMessage = "Success";
                            // Stored with resultCode "0" before the sprite step. If that step
                            // throws, the catch below replaces this stored value with a failure
                            // and the attempt is retried.
                            APIHelper.instance.getAccountPvpInfoResponse = getAccountPvpInfoResponse;

                            // A body without accountPvpInfo throws here and lands in the catch as
                            // a failed attempt.
                            if(getAccountPvpInfoResponse.accountPvpInfo.versusApexGraphUrl != null) {
                                string fullCoinSpriteFileName = Utilities.GetFullSpriteFileName("Valor");
                                // The download starts only when the sprite is neither in the
                                // in-memory pool nor on disk, so calls made after it has been
                                // pooled or saved start no further request.
                                Sprite nativeTokenSprite = ImageScript.GetSpriteFromPool(fullCoinSpriteFileName, "local");
                                if(nativeTokenSprite == null) {
                                    if(!ImageScript.ImageOnDirectory(fileName: fullCoinSpriteFileName)) {
                                        string localPath = ImageScript.GetLocalPathFromName(fullCoinSpriteFileName);
                                        // Started on this component and not awaited, so the
                                        // callback can run before the sprite has finished loading;
                                        // the source is flagged as SVG.
                                        StartCoroutine(ImageScript.LoadAndAddToSpritePool(getAccountPvpInfoResponse.accountPvpInfo.versusApexGraphUrl, fullCoinSpriteFileName, null, isSVG: true));
                                    }
                                }
                            }

                            success = true;
                        }
                        catch (Exception e)
                        {
                            getAccountPvpInfoResponse = new GetAccountPvpInfoResponse();
                            getAccountPvpInfoResponse.resultCode = "1";
                            getAccountPvpInfoResponse.resultMessage = "Exception [" + e.Message + "]";
                            APIHelper.instance.getAccountPvpInfoResponse = getAccountPvpInfoResponse;
                        }
                        break;
                    case UnityWebRequest.Result.ConnectionError:
                        getAccountPvpInfoResponse = new GetAccountPvpInfoResponse();
                        getAccountPvpInfoResponse.resultCode = "1";
                        getAccountPvpInfoResponse.resultMessage = "ConnectionError";
                        APIHelper.instance.getAccountPvpInfoResponse = getAccountPvpInfoResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getAccountPvpInfoResponse = new GetAccountPvpInfoResponse();
                        getAccountPvpInfoResponse.resultCode = "1";
                        getAccountPvpInfoResponse.resultMessage = "ProtocolError [" + GetRequest.error + "]";
                        APIHelper.instance.getAccountPvpInfoResponse = getAccountPvpInfoResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getAccountPvpInfoResponse = new GetAccountPvpInfoResponse();
                        getAccountPvpInfoResponse.resultCode = "1";
                        getAccountPvpInfoResponse.resultMessage = "DataProcessingError [" + GetRequest.error + "]";
                        APIHelper.instance.getAccountPvpInfoResponse = getAccountPvpInfoResponse;
                        break;
                }
            }

            if (success)
            {
                break;
            }

            i++;
        }

        // Runs after the loop even when every attempt failed; callers check resultCode on
        // getAccountPvpInfoResponse.
        if (callbackAction != null)
        {
            callbackAction.Invoke();
        }
    }
}
