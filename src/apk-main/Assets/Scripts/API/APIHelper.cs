using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AxieMixer.Unity;
using System.Diagnostics.CodeAnalysis;
using UnityEngine.Events;
using UnityEngine.Networking;
using TMPro;
using NativeIAPHelper;
using NativeUIHelper;
using System.Text;
using DataConversionHelper;

public partial class APIHelper : MonoBehaviour
{
    public static APIHelper instance;

    const string PROD_PREFIX = "https://";
    const string PROD_BASE_HOST_NAME = "prodgame.gameserver.example";
    const string LOCALHOST_PREFIX = "http://";
    const string LOCALHOST_BASE_HOST_NAME = "localhost:8088";
    public const string LOCALHOST_PLAYER_PREFS_KEY = "LOCALHOST";
    public const int LOCALHOST_PLAYER_PREFS_ENABLED_VALUE = 1;
    public const string API_DEBUG_PLAYER_PREFS_KEY = "API_DEBUG";
    public const int API_DEBUG_PLAYER_PREFS_ENABLED_VALUE = 1;
    const string SESSION_EXPIRED_RESULT_CODE = "4";
    const string CONCURRENT_SESSION_RESULT_CODE = "5";
    const float API_RETRY_DELAY_SECONDS = 3f;
    const int API_REQUEST_TIMEOUT_SECONDS = 30;

    public int currThreadCount = 0;

    public int collectAllGymEarningRequestCount = 0;
    //*******************RESPONSES
    public EventResponse sendIdentifyEventResponse;
    public GetAxieDetailResponse getAxieDetailResponse;
    public GetAxieListResponse getAxieListResponse;
    public GetAxieListResponse getEnlistedAxieListResponse;
    public GetAxieListResponse getAxieBriefListResponse;
    public GetGymOwnerSessionsResponse getGymOwnerSessionsResponse;
    public GetAllResponse getAllResponse;
    public GetLeaderboardResponse getLeaderboardResponse;
    public GetDojoLeaderboardResponse getDojoLeaderboardResponse;
    public GetHunterLeaderboardResponse getHunterLeaderboardResponse;
    public GetArenaLeaderboardResponse getArenaLeaderboardResponse;
    public GetValorLeaderboardResponse getValorLeaderboardResponse;
    public GetValorLeaderboardResponse getAirdropLeaderboardResponse;
    public GetExploreLeaderboardResponse getExploreLeaderboardResponse;
    public GetArenaHistoryResponse getArenaHistoryResponse;
    public GenericResponse updateProfileIconIdResponse;
    public ListSettingsResponse listSettingsResponse;
    public LoginResponse loginResponse;
    public GetAccountWalletResponseWrapper getAccountWalletResponseWrapper;
    public GetAccountItemsResponseWrapper getAccountItemsResponseWrapper;
    public ChallengeDojoResponse challengeDojoResponse;
    public SetDojoMasterResponse setDojoMasterResponse;
    public EndChallengeResponse endChallengeResponse;
    public TransferExpResponse transferExpResponse;
    public GenericResponse morphPartResponse;
    public GenericResponse refineSpiritResponse;
    public GenericItemResponse mergeScrollResponse;
    public GenericItemResponse salvageScrollResponse;
    public GenericItemResponse craftScrollResponse;
    public GenericItemResponse removeEquipResponse;
    public GenericTeamResponse createTeamResponse;
    public GenericTeamResponse updateTeamResponse;
    public DeleteTeamResponse deleteTeamResponse;
    public GetTeamListResponse getTeamListResponse;
    public GenericResponse setDefaultTeamResponse;
    public GenericResponse setArenaDefTeamResponse;
    public GenericResponse setTeamNameResponse;
    public ReorderTeamResponse reorderTeamResponse;
    public InitiateArenaResponse initiateArenaResponse;
    public InitiateBattleResponse initiateBattleResponse;
    public InitiateTrainingResponse initiateTrainingResponse;
    public GenericScoutingResponse initiateScoutingResponse;
    public GenericResponse initiateMassScoutingResponse;
    public GenericResponse cancelSessionResponse;
    public InitiateExploreResponse initiateExploreResponse;
    public GenericExploreResponse campExploreResponse;
    public MoveExploreResponse moveExploreResponse;
    public GenericItemResponse harvestExploreResponse;
    public GenericItemResponse purchaseOfferResponse;
    public GenericItemResponse craftMetaResponse;
    public GenericItemResponse upgradeMetaResponse;
    public GenericItemResponse salvageMetaResponse;
    public GenericItemResponse useItemResponse;
    public GenericItemResponse enchantItemResponse;
    public GenericItemResponse disenchantItemResponse;
    public GenericItemResponse upgradeItemResponse;
    public GenericItemResponse resetItemResponse;
    public GenericItemResponse salvageItemResponse;
    public GenericItemResponse claimQuestResponse;
    public ProgressionQuestsResponse progressionQuestsResponse;
    public ProgressionQuestStatusResponse progressionQuestStatusResponse;
    public WeeklyFreebieEligibilityResponse weeklyFreebieEligibilityResponse;
    public ProgressionClaimResponse progressionClaimResponse;
    public BossRaidLobbyResponse refreshBossRaidLobbyResponse;
    public BossRaidBoardResponse refreshBossRaidBoardResponse;
    public BossRaidDetailResponse refreshBossRaidDetailResponse;
    public BossRaidMyRaidsResponse refreshMyBossRaidsResponse;
    public BossRaidOpenResponse openBossRaidResponse;
    public BossRaidInitiateAttackResponse initiateBossRaidAttackResponse;
    public BossRaidEndAttackResponse endBossRaidAttackResponse;
    public BossRaidClaimRewardResponse claimBossRaidRewardResponse;
    public GenericItemResponse collectMailResponse;
    public GenericItemResponse collectAllMailResponse;
    public GenericResponse removeMailResponse;
    public GenericItemResponse claimAllQuestsResponse;
    public GenericItemResponse claimAllSeasonQuestsResponse;
    public CollectGymEarningResponse abandonGymResponse;
    public CollectGymEarningResponse collectGymEarningResponse;
    public CollectGymEarningResponse collectAllGymEarningResponse;
    public ReceiveBlessingResponse receiveBlessingResponse;
    public EndBattleResponse endBattleResponse;
    public EndArenaResponse endArenaResponse;
    public GetAccountTokenResponse getAccountTokenResponse;
    public WalletLoginChallengeResponseObj walletLoginChallengeResponse;
    public MobileWalletLoginStartResponseObj mobileWalletLoginStartResponse;
    public MobileWalletLoginPollResponseObj mobileWalletLoginPollResponse;
    public WebHandoffResponseObj webHandoffResponse;
    public SessionCheckResponseObj sessionCheckResponse;
    public GetGymListResponse getGymListResponse;
    public GetMarketplaceItemsResponse getMarketplaceItemsResponse;
    public GetMarketplaceItemBidsResponse getMarketplaceItemBidsResponse;
    public GetExploreSessionsResponse getExploreSessionsResponse;
    public GenericResponse updateEnlistAxieResponse;
    public GenericMarketplaceItemResponse listItemResponse;
    public GenericMarketplaceItemResponse relistItemResponse;
    public GenericMarketplaceItemBidResponse bidItemResponse;
    
    public GenericItemResponse collectMarketplaceItemReturnResponse;

    public GenericItemResponse collectMarketplaceItemSalesResponse;

    public GenericItemResponse collectMarketplaceItemBidReturnResponse;

    public GenericItemResponse collectMarketplaceItemBidSalesResponse;

    public string axieResponseString = "";
    public string monsterResponseString = "";

    public List<Axie> fullAxieList;

    public List<Axie> fullMonsterList;
    
    public List<Axie> currAxieList;

    public int loadCount = 0;

    public static List<Axie> GetAxieListFromAccount(List<Axie> rawAxieList) {
        List<Axie> axieList = rawAxieList;
        AxieDatabaseHelper.FetchDatabase(axieList);
        instance.fullAxieList = axieList;
        return instance.fullAxieList;
    }

    public static List<Axie> GetAxieList() {
        GetAxieListFromAccount(instance.getAccountWalletResponseWrapper.response.data.getAccountWallet.accountAxies);
        return instance.fullAxieList;
    }
    public static List<Axie> GetMonsterList() {
        GetAxieBriefListResponse response = JsonUtility.FromJson<GetAxieBriefListResponse>(instance.monsterResponseString);
        instance.fullMonsterList = response.GetAxieList();
        return instance.fullMonsterList;
    }

    public static void SetAxieList(List<Axie> axieList)
    {
        instance.currAxieList = axieList;
    }

    public static void SetAxieResponse(string response)
    {
        instance.axieResponseString = response;
    }

    public static void SetMonsterResponse(string response) {
        instance.monsterResponseString = response;
    }

    IEnumerator WaitForThread()
    {
        while (currThreadCount >= MAX_THREAD)
        {
            yield return null;
        }

        currThreadCount += 1;
    }

    static void LogApiCall(UnityWebRequest webRequest) {
        if (apiDebugLogEnabled == false) {
            return;
        }

        if (webRequest == null) {
            Debug.Log("APIHelper API call");
            return;
        }

        Debug.Log("APIHelper API call: " + webRequest.method + " " + GetSanitizedApiLogUrl(webRequest.url));
    }

    static string GetSanitizedApiLogUrl(string url) {
        if (string.IsNullOrEmpty(url)) {
            return string.Empty;
        }

        for (var i = 0; i < SENSITIVE_API_LOG_QUERY_KEYS.Length; i++) {
            url = MaskQueryValue(url, SENSITIVE_API_LOG_QUERY_KEYS[i]);
        }

        return url;
    }

    static string MaskQueryValue(string url, string key) {
        var pattern = key + "=";
        var searchFrom = 0;

        while (searchFrom < url.Length) {
            var keyIndex = url.IndexOf(pattern, searchFrom, StringComparison.OrdinalIgnoreCase);
            if (keyIndex < 0) {
                break;
            }

            var valueStart = keyIndex + pattern.Length;
            var valueEnd = url.IndexOf('&', valueStart);
            if (valueEnd < 0) {
                valueEnd = url.Length;
            }

            url = url.Substring(0, valueStart) + "<redacted>" + url.Substring(valueEnd);
            searchFrom = valueStart + "<redacted>".Length;
        }

        return url;
    }

    static void InitializeApiDebugLogConfiguration() {
        apiDebugLogEnabled = ShouldUseApiDebugLog();
    }

    static bool ShouldUseApiDebugLog() {
        if (PlayerPrefs.HasKey(API_DEBUG_PLAYER_PREFS_KEY) == false) {
            return false;
        }

        var intValue = PlayerPrefs.GetInt(API_DEBUG_PLAYER_PREFS_KEY, 0);
        if (intValue == API_DEBUG_PLAYER_PREFS_ENABLED_VALUE) {
            return true;
        }

        var stringValue = PlayerPrefs.GetString(API_DEBUG_PLAYER_PREFS_KEY, string.Empty);
        return stringValue.Equals("1") || stringValue.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    public static void RevertBaseIP() {
        instance.DoRevertBaseIP();
    }

    public void DoRevertBaseIP () {
        baseIP = BASE_HOST_NAME;
    }

    public static void GetDNSResolvedIP(UnityAction callbackAction) {
        instance.StartCoroutineCallGetDNSResolvedIP(callbackAction);
    }

    public void StartCoroutineCallGetDNSResolvedIP(UnityAction callbackAction) {
        StartCoroutine(instance.CallGetDNSResolvedIP(callbackAction));
    }

    IEnumerator CallGetDNSResolvedIP(UnityAction callbackAction) {
        if (IsUsingLocalhostEndpoint()) {
            baseIP = BASE_HOST_NAME;
            if (callbackAction != null) callbackAction();
            yield break;
        }

        var req = UnityWebRequest.Get(DNS_QUERY_URL);
        req.SetRequestHeader("accept", "application/dns-json");
        LogApiCall(req);
        yield return req.SendWebRequest();

        if(req.result == UnityWebRequest.Result.Success)
        {
            DNSResponse res = JsonUtility.FromJson<DNSResponse>(req.downloadHandler.text);
            if(res != null && res.Answer != null && res.Answer.Count > 0 && res.Answer[0].data.Contains(".")) {
                baseIP = res.Answer[0].data;
            }
        }

        if (callbackAction != null)
            callbackAction();
    }

    public static void DownloadImage(string resourceName, UnityAction<string, Sprite> callbackAction) {
        instance.StartCoroutineDownloadImage(resourceName, callbackAction);
    }

    public void StartCoroutineDownloadImage(string resourceName, UnityAction<string, Sprite> callbackAction) {
        StartCoroutine(instance.CallDownloadImage(resourceName, callbackAction));
    }

    IEnumerator CallDownloadImage(string resourceName, UnityAction<string, Sprite> callbackAction) {
        var url = BASE_RESOURCE_URL + resourceName;
        var www = UnityWebRequestTexture.GetTexture(url);

        LogApiCall(www);
        yield return www.SendWebRequest();

        Sprite sprite = null;
        try {
            Texture2D texture = DownloadHandlerTexture.GetContent(www);
            Rect rec = new Rect(0, 0, texture.width, texture.height);
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            sprite = Sprite.Create(texture, rec, pivot, 100);
            if (callbackAction != null)
                callbackAction(resourceName, sprite);
        } catch (Exception e) {
            Debug.LogError("Error Loading [" + resourceName + "] Msg: " + e.ToString());
            if (callbackAction != null)
                callbackAction(resourceName, null);
        }
    }

    public static void SetRequestHeaders(UnityWebRequest webRequest) {
        webRequest.SetRequestHeader(CONTENT_TYPE, APPLICATION_JSON);
        webRequest.SetRequestHeader(ACCEPT_HEADER, APPLICATION_JSON);
        webRequest.SetRequestHeader(PLATFORM_OS_HEADER, SystemInfo.operatingSystem);
        webRequest.SetRequestHeader(DEVICE_MODEL_HEADER, SystemInfo.deviceModel);
        webRequest.SetRequestHeader(CLIENT_TYPE_HEADER, SystemInfo.deviceType.ToString());
        webRequest.SetRequestHeader(CLIENT_VERSION_HEADER, Application.version.ToString());

        if(AxieSessionHelper.GetSessionId() != null) {
            webRequest.SetRequestHeader(SESSION_ID_HEADER, AxieSessionHelper.GetSessionId());
        }

        if (AxieSessionHelper.GetLastEvent() != null) {
            webRequest.SetRequestHeader(LAST_EVENT_HEADER, AxieSessionHelper.GetLastEvent());
        }

        if (AxieSessionHelper.GetEventCount() >= 0) {
            webRequest.SetRequestHeader(EVENT_COUNT_HEADER, AxieSessionHelper.GetEventCount().ToString());
        }

        if(AxieSessionHelper.GetAccountWallet() != null && AxieSessionHelper.GetAccountWallet().userId != null) {
            webRequest.SetRequestHeader(USER_ID_HEADER, AxieSessionHelper.GetAccountWallet().userId);
        }
    }

    public static void SetIVRequestHeaders(UnityWebRequest webRequest, string iv) {
        webRequest.SetRequestHeader(IV_HEADER, iv);
    }

    public static void SetTrackingRequestHeaders(UnityWebRequest webRequest)
    {
        webRequest.SetRequestHeader(CONTENT_TYPE, APPLICATION_JSON);
        webRequest.SetRequestHeader(AUTHORIZATION_HEADER, "Basic " + AxieSessionHelper.GetTracker());
    }

    public static void ReadResponseHeaders(UnityWebRequest webRequest) {
        var lastEventString = webRequest.GetResponseHeader(LAST_EVENT_HEADER);
        if (lastEventString != null && lastEventString.Length > 0) {
            AxieSessionHelper.SetLastEvent(lastEventString);
        }

        var eventCountString = webRequest.GetResponseHeader(EVENT_COUNT_HEADER);
        if (eventCountString != null && eventCountString.Length > 0) {
            AxieSessionHelper.SetEventCount(Int32.Parse(eventCountString));
        }
    }

    public IEnumerator RefreshSessionIfExpired() {
        var accessToken = AxieSessionHelper.GetAccessToken();
        if (accessToken != null && accessToken.Length > 0) {
            yield return StartCoroutine(instance.CallGetAccountByToken(accessToken, null, null));
        }
    }

    IEnumerator WaitForCollectAllGymEarningToFinish() {
        while (collectAllGymEarningRequestCount > 0) {
            yield return null;
        }
    }

    static bool IsSessionExpiredResponse(string resultCode) {
        return resultCode != null && resultCode.Equals(SESSION_EXPIRED_RESULT_CODE);
    }

    static bool IsConcurrentSessionResponse(string resultCode) {
        return resultCode != null && resultCode.Equals(CONCURRENT_SESSION_RESULT_CODE);
    }

    static GenericItemResponse BuildGenericItemErrorResponse(UnityWebRequest webRequest, string fallbackMessage) {
        if (webRequest != null && webRequest.downloadHandler != null) {
            var responseText = webRequest.downloadHandler.text;
            if (!string.IsNullOrEmpty(responseText)) {
                try {
                    var parsedResponse = JsonUtility.FromJson<GenericItemResponse>(responseText);
                    if (parsedResponse != null && !string.IsNullOrEmpty(parsedResponse.resultCode)) {
                        return parsedResponse;
                    }
                } catch (Exception) {
                }
            }
        }

        return new GenericItemResponse {
            resultCode = "1",
            resultMessage = fallbackMessage
        };
    }

    static T BuildBossRaidErrorResponse<T>(string fallbackMessage) where T : BossRaidResponseBase, new() {
        return new T {
            resultCode = "1",
            resultMessage = fallbackMessage
        };
    }

    static string EscapeQueryValue(string value) {
        return UnityWebRequest.EscapeURL(value ?? "");
    }

    static string BuildBossRaidAccountQuery(string accountWalletId) {
        return BuildBossRaidAccountQuery(accountWalletId, null);
    }

    static string BuildBossRaidAccountQuery(string accountWalletId, string view) {
        var escapedAccountWalletId = EscapeQueryValue(accountWalletId);
        var query = "?accountWalletId=" + escapedAccountWalletId + "&id=" + escapedAccountWalletId;
        if (!string.IsNullOrEmpty(view)) {
            query += "&view=" + EscapeQueryValue(view);
        }

        return query;
    }

    IEnumerator CallBossRaidJsonGet<T>(string url, Action<T> assignResponse, UnityAction callbackAction) where T : BossRaidResponseBase, new() {
        var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if (tryCount > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url)) {
                SetRequestHeaders(webRequest);
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();

                T parsedResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        parsedResponse = BuildBossRaidErrorResponse<T>("ConnectionError");
                        assignResponse(parsedResponse);
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        parsedResponse = BuildBossRaidErrorResponse<T>("DataProcessingError [" + webRequest.error + "]");
                        assignResponse(parsedResponse);
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        parsedResponse = BuildBossRaidErrorResponse<T>("ProtocolError [" + webRequest.error + "]");
                        assignResponse(parsedResponse);
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            var result = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            parsedResponse = JsonUtility.FromJson<T>(result);
                            if (parsedResponse == null) {
                                parsedResponse = BuildBossRaidErrorResponse<T>("EmptyResponse");
                            }
                            assignResponse(parsedResponse);
                            success = true;
                        } catch (Exception ex) {
                            parsedResponse = BuildBossRaidErrorResponse<T>("Exception [" + ex.Message + "]");
                            assignResponse(parsedResponse);
                        }

                        if (parsedResponse != null && IsSessionExpiredResponse(parsedResponse.resultCode)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }

                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null) {
            callbackAction();
        }
    }

    IEnumerator CallBossRaidJsonPost<T>(string serviceName, string payload, Action<T> assignResponse, UnityAction callbackAction, bool encryptPayload = false) where T : BossRaidResponseBase, new() {
        var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if (tryCount > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + serviceName, "POST")) {
                SetRequestHeaders(webRequest);

                byte[] postData;
                if (encryptPayload) {
                    byte[] iv = null;
                    var encryptedPayload = CryptoHelper.Encrypt(payload, AxieSessionHelper.GetK(), out iv);
                    var ivString = Convert.ToBase64String(iv);
                    SetIVRequestHeaders(webRequest, ivString);
                    postData = System.Text.Encoding.UTF8.GetBytes(encryptedPayload);
                } else {
                    postData = System.Text.Encoding.UTF8.GetBytes(payload);
                }

                webRequest.uploadHandler = new UploadHandlerRaw(postData);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();

                T parsedResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        parsedResponse = BuildBossRaidErrorResponse<T>("ConnectionError");
                        assignResponse(parsedResponse);
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        parsedResponse = BuildBossRaidErrorResponse<T>("DataProcessingError [" + webRequest.error + "]");
                        assignResponse(parsedResponse);
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        parsedResponse = BuildBossRaidErrorResponse<T>("ProtocolError [" + webRequest.error + "]");
                        assignResponse(parsedResponse);
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            var result = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            parsedResponse = JsonUtility.FromJson<T>(result);
                            if (parsedResponse == null) {
                                parsedResponse = BuildBossRaidErrorResponse<T>("EmptyResponse");
                            }
                            assignResponse(parsedResponse);
                            success = true;
                        } catch (Exception ex) {
                            parsedResponse = BuildBossRaidErrorResponse<T>("Exception [" + ex.Message + "]");
                            assignResponse(parsedResponse);
                        }

                        if (parsedResponse != null && IsSessionExpiredResponse(parsedResponse.resultCode)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }

                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        if (callbackAction != null) {
            callbackAction();
        }
    }

    public static void RefreshBossRaidLobby(string accountWalletId, UnityAction callbackAction) {
        RefreshBossRaidLobby(accountWalletId, null, callbackAction);
    }

    public static void RefreshBossRaidLobby(string accountWalletId, string view, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshBossRaidLobby(accountWalletId, view, callbackAction));
    }

    IEnumerator CallRefreshBossRaidLobby(string accountWalletId, string view, UnityAction callbackAction) {
        var url = GetBaseGameServicesUrl() + REFRESH_BOSS_RAID_LOBBY_SERVICE_NAME + BuildBossRaidAccountQuery(accountWalletId, view);
        yield return CallBossRaidJsonGet<BossRaidLobbyResponse>(url, response => instance.refreshBossRaidLobbyResponse = response, callbackAction);
    }

    public static void RefreshBossRaidBoard(string accountWalletId, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshBossRaidBoard(accountWalletId, callbackAction));
    }

    IEnumerator CallRefreshBossRaidBoard(string accountWalletId, UnityAction callbackAction) {
        var url = GetBaseGameServicesUrl() + REFRESH_BOSS_RAID_BOARD_SERVICE_NAME + BuildBossRaidAccountQuery(accountWalletId);
        yield return CallBossRaidJsonGet<BossRaidBoardResponse>(url, response => instance.refreshBossRaidBoardResponse = response, callbackAction);
    }

    public static void RefreshBossRaidDetail(string accountWalletId, string bossRaidId, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshBossRaidDetail(accountWalletId, bossRaidId, callbackAction));
    }

    IEnumerator CallRefreshBossRaidDetail(string accountWalletId, string bossRaidId, UnityAction callbackAction) {
        var request = new BossRaidDetailRequest(accountWalletId, bossRaidId);
        var payload = JsonUtility.ToJson(request);
        yield return CallBossRaidJsonPost<BossRaidDetailResponse>(REFRESH_BOSS_RAID_DETAIL_SERVICE_NAME, payload, response => instance.refreshBossRaidDetailResponse = response, callbackAction);
    }

    public static void RefreshMyBossRaids(string accountWalletId, UnityAction callbackAction) {
        RefreshMyBossRaids(accountWalletId, null, callbackAction);
    }

    public static void RefreshMyBossRaids(string accountWalletId, string view, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshMyBossRaids(accountWalletId, view, callbackAction));
    }

    IEnumerator CallRefreshMyBossRaids(string accountWalletId, string view, UnityAction callbackAction) {
        var url = GetBaseGameServicesUrl() + REFRESH_MY_BOSS_RAIDS_SERVICE_NAME + BuildBossRaidAccountQuery(accountWalletId, view);
        yield return CallBossRaidJsonGet<BossRaidMyRaidsResponse>(url, response => instance.refreshMyBossRaidsResponse = response, callbackAction);
    }

    public static void OpenBossRaid(BossRaidOpenRequest request, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallOpenBossRaid(JsonUtility.ToJson(request), callbackAction));
    }

    IEnumerator CallOpenBossRaid(string payload, UnityAction callbackAction) {
        yield return CallBossRaidJsonPost<BossRaidOpenResponse>(OPEN_BOSS_RAID_SERVICE_NAME, payload, response => instance.openBossRaidResponse = response, callbackAction);
    }

    public static void InitiateBossRaidAttack(BossRaidAttackRequest request, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallInitiateBossRaidAttack(JsonUtility.ToJson(request), callbackAction));
    }

    IEnumerator CallInitiateBossRaidAttack(string payload, UnityAction callbackAction) {
        yield return CallBossRaidJsonPost<BossRaidInitiateAttackResponse>(INITIATE_BOSS_RAID_ATTACK_SERVICE_NAME, payload, response => instance.initiateBossRaidAttackResponse = response, callbackAction);
    }

    public static void EndBossRaidAttack(BossRaidEndAttackRequest request, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallEndBossRaidAttack(JsonUtility.ToJson(request), callbackAction));
    }

    IEnumerator CallEndBossRaidAttack(string payload, UnityAction callbackAction) {
        yield return CallBossRaidJsonPost<BossRaidEndAttackResponse>(END_BOSS_RAID_ATTACK_SERVICE_NAME, payload, response => instance.endBossRaidAttackResponse = response, callbackAction, true);
    }

    public static void ClaimBossRaidReward(BossRaidDetailRequest request, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallClaimBossRaidReward(JsonUtility.ToJson(request), callbackAction));
    }

    IEnumerator CallClaimBossRaidReward(string payload, UnityAction callbackAction) {
        yield return CallBossRaidJsonPost<BossRaidClaimRewardResponse>(CLAIM_BOSS_RAID_REWARD_SERVICE_NAME, payload, response => instance.claimBossRaidRewardResponse = response, callbackAction);
    }

    public static void GetAccountByToken(string accessToken, UnityAction callbackAction) {
        instance.StartCoroutineCallGetAccountByToken(accessToken, callbackAction);
    }

    public void StartCoroutineCallGetAccountByToken(string accessToken, UnityAction callbackAction) {
        StartCoroutine(instance.CallGetAccountByToken(accessToken, callbackAction, null));
    }

    public static void GetAccountByTokenIfCurrent(string accessToken, UnityAction callbackAction, Func<bool> isCurrent) {
        instance.StartCoroutine(instance.CallGetAccountByToken(accessToken, callbackAction, isCurrent));
    }
}
