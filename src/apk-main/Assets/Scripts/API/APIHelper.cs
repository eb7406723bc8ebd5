/*
 * Client for the backend HTTP services. It builds endpoint URLs, attaches device and session
 * headers, sends UnityWebRequests from coroutines on the single instance, and stores each parsed
 * reply in a public response field before calling the caller's parameterless callback. Static
 * entry points only forward to instance coroutines, so instance must be set before any of them is
 * called. Outgoing requests carry the session id, last event and event count from
 * AxieSessionHelper, and ReadResponseHeaders copies new values from each reply back into it for
 * the next request. Boss raid calls share one GET loop and one POST loop; both retry failed or
 * session-expired attempts and refresh the session by access token between tries. The class also
 * resolves the host address, downloads images as sprites and masks secret query values in debug
 * URL logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AxieMixer.Unity;
using System.Diagnostics.CodeAnalysis;
using UnityEngine.Events;
using UnityEngine.Networking;
using TMPro;
using System.Text;

public partial class APIHelper : MonoBehaviour
{
    /// <summary>
    /// Singleton that every static wrapper calls into. Each coroutine is started on this component,
    /// and the static list helpers read and write its fields, so it must be assigned before any
    /// static method runs or they throw a NullReferenceException.
    /// </summary>
    public static APIHelper instance;

    /// <summary>
    /// Scheme and host constants for a production endpoint and a localhost endpoint. They are kept
    /// as separate pieces so the scheme (https or http) can change along with the host.
    /// </summary>
    const string PROD_PREFIX = "https://";
    const string PROD_BASE_HOST_NAME = "prodgame.gameserver.example";
    const string LOCALHOST_PREFIX = "http://";
    const string LOCALHOST_BASE_HOST_NAME = "localhost:8088";
    public const string LOCALHOST_PLAYER_PREFS_KEY = "LOCALHOST";
    public const int LOCALHOST_PLAYER_PREFS_ENABLED_VALUE = 1;
    /// <summary>
    /// Read by ShouldUseApiDebugLog, which accepts an int 1, or a string "1" or "true" in any
    /// letter case, as enabled.
    /// </summary>
    public const string API_DEBUG_PLAYER_PREFS_KEY = "API_DEBUG";
    public const int API_DEBUG_PLAYER_PREFS_ENABLED_VALUE = 1;
    /// <summary>
    /// Result codes are compared as strings by IsSessionExpiredResponse and
    /// IsConcurrentSessionResponse, so a reply matches only when resultCode is exactly "4" or "5",
    /// with no padding or numeric form.
    /// </summary>
    const string SESSION_EXPIRED_RESULT_CODE = "4";
    const string CONCURRENT_SESSION_RESULT_CODE = "5";
    /// <summary>
    /// Retry budget for the boss raid loops: at most MAX_RETRY = 3 attempts, with an unscaled wait
    /// of API_RETRY_DELAY_SECONDS before the second and third. A call that fails every time
    /// therefore waits about 6 seconds on top of the three request times.
    /// </summary>
    const float API_RETRY_DELAY_SECONDS = 3f;
    const int API_REQUEST_TIMEOUT_SECONDS = 30;
    const int MAX_RETRY = 3;
    /// <summary>
    /// Ceiling checked by WaitForThread; a fifth waiting coroutine stalls until one of four slots
    /// is free.
    /// </summary>
    const int MAX_THREAD = 4;
    const int MAX_LEADERBOARD = 50;
    const int MAX_VALOR_LEADERBOARD = 100;
    const int MAX_AIRDROP_LEADERBOARD = 100;
    const int MAX_HISTORY = 50;

    /// <summary>
    /// Endpoint pieces joined by the URL properties below; those properties call
    /// InitializeEndpointConfiguration(true) before reading them.
    /// </summary>
    static string PREFIX;
    public static string BASE_HOST_NAME;
    public static string DEFAULT_BASE_BACKEND_GAME_SERVICES_URL;
    static string DNS_QUERY_URL;
    static bool endpointInitialized = false;
    /// <summary>
    /// Cached flag read by LogApiCall. A change to the PlayerPrefs value has no effect until
    /// InitializeApiDebugLogConfiguration runs again.
    /// </summary>
    static bool apiDebugLogEnabled = false;
    /// <summary>
    /// Query parameter names whose values MaskQueryValue replaces in logged URLs. Matching ignores
    /// letter case.
    /// </summary>
    static readonly string[] SENSITIVE_API_LOG_QUERY_KEYS = { "accessToken", "sid", "code" };

    static string BASE_RESOURCE_URL {
        get {
            InitializeEndpointConfiguration(true);
            return PREFIX + BASE_HOST_NAME + "/resources/";
        }
    }

    /// <summary>
    /// Tracking identify endpoint, built the same way as BASE_RESOURCE_URL with the same
    /// initialization call on every read.
    /// </summary>
    static string SM_TRACKING_API {
        get {
            InitializeEndpointConfiguration(true);
            return PREFIX + BASE_HOST_NAME + "/tracking/identify";
        }
    }

    /// <summary>
    /// Header names. SetRequestHeaders uses the X- headers, SetTrackingRequestHeaders sends only
    /// Content-Type and Authorization, and IV_HEADER is set only for encrypted POST bodies.
    /// </summary>
    const string CONTENT_TYPE = "Content-Type";
    const string APPLICATION_JSON = "application/json";
    const string ACCEPT_HEADER = "Accept";
    const string AUTHORIZATION_HEADER = "Authorization";
    const string PLATFORM_OS_HEADER = "X-Platform-OS";
    const string DEVICE_MODEL_HEADER = "X-Device-Model";
    const string CLIENT_TYPE_HEADER = "X-Client-Type";
    const string CLIENT_VERSION_HEADER = "X-Client-Version";
    const string SESSION_ID_HEADER = "X-Session-Id";
    const string LAST_EVENT_HEADER = "X-Last-Event";
    const string EVENT_COUNT_HEADER = "X-Event-Count";
    const string USER_ID_HEADER = "X-User-Id";
    const string IV_HEADER = "X-IV";

    /// <summary>
    /// Path segments appended to the base game services URL. A GET adds a query string after the
    /// segment, as in GetBaseGameServicesUrl() + "refresh-boss-raid-lobby" +
    /// "?accountWalletId=...", while a POST puts its JSON in the body instead.
    /// </summary>
    const string ABANDON_GYM_SERVICE_NAME = "abandon-gym";
    const string BID_ITEM_SERVICE_NAME = "bid-item";
    const string CAMP_EXPLORE_SERVICE_NAME = "camp-explore";
    const string CANCEL_SESSION_SERVICE_NAME = "cancel-session";
    const string CHALLENGE_DOJO_SERVICE_NAME = "challenge-dojo";
    const string CLAIM_ALL_QUESTS_SERVICE_NAME = "claim-all-quests";
    const string CLAIM_ALL_SEASON_QUESTS_SERVICE_NAME = "claim-all-season-quests";
    const string CLAIM_BOSS_RAID_REWARD_SERVICE_NAME = "claim-boss-raid-reward";
    const string CLAIM_PROGRESSION_QUEST_SERVICE_NAME = "claim-progression-quest";
    const string CLAIM_QUEST_SERVICE_NAME = "claim-quest";
    const string COLLECT_ALL_GYM_EARNING_SERVICE_NAME = "collect-all-gym-earning";
    const string COLLECT_ALL_MAIL_SERVICE_NAME = "collect-all-mail";
    const string COLLECT_BID_RETURN_SERVICE_NAME = "collect-bid-return";
    const string COLLECT_BID_SALES_SERVICE_NAME = "collect-bid-sales";
    const string COLLECT_GYM_EARNING_SERVICE_NAME = "collect-gym-earning";
    const string COLLECT_ITEM_RETURN_SERVICE_NAME = "collect-item-return";
    const string COLLECT_ITEM_SALES_SERVICE_NAME = "collect-item-sales";
    const string COLLECT_MAIL_SERVICE_NAME = "collect-mail";
    const string CRAFT_META_SERVICE_NAME = "craft-meta";
    const string CRAFT_SCROLL_SERVICE_NAME = "craft-scroll";
    const string CREATE_TEAM_SERVICE_NAME = "create-team";
    const string DELETE_TEAM_SERVICE_NAME = "delete-team";
    const string DISENCHANT_ITEM_SERVICE_NAME = "disenchant-item";
    const string ENCHANT_ITEM_SERVICE_NAME = "enchant-item";
    const string END_ARENA_SERVICE_NAME = "end-arena";
    const string END_BATTLE_SERVICE_NAME = "end-battle";
    const string END_BOSS_RAID_ATTACK_SERVICE_NAME = "end-boss-raid-attack";
    const string END_CHALLENGE_SERVICE_NAME = "end-challenge";
    const string GET_ACCOUNT_BY_ACCESS_TOKEN_SERVICE_NAME = "get-account-by-access-token";
    const string GET_ACCOUNT_BY_TOKEN_SERVICE_NAME = "get-account-by-token";
    const string GET_ACCOUNT_FULL_SERVICE_NAME = "get-account-full";
    const string GET_ACCOUNT_ITEMS_SERVICE_NAME = "get-account-items";
    const string GET_ACCOUNT_PVP_INFO_SERVICE_NAME = "get-account-pvp-info";
    const string GET_ACCOUNT_SERVICE_NAME = "get-account";
    const string GET_AIRDROP_LEADERBOARD_SERVICE_NAME = "get-airdrop-leaderboard";
    const string GET_ALL_SERVICE_NAME = "get-all";
    const string GET_ARENA_HISTORY_SERVICE_NAME = "get-arena-history";
    const string GET_ARENA_LEADERBOARD_SERVICE_NAME = "get-arena-leaderboard";
    const string GET_AXIE_BRIEF_LIST_SERVICE_NAME = "get-axie-brief-list";
    const string GET_AXIE_DETAIL_SERVICE_NAME = "get-axie-detail";
    const string GET_AXIE_LIST_SERVICE_NAME = "get-axie-list";
    const string GET_BIDS_BY_ACCOUNT_SERVICE_NAME = "get-bids-by-account";
    const string GET_BIDS_BY_ITEM_SERVICE_NAME = "get-bids-by-item";
    const string GET_DOJO_LEADERBOARD_SERVICE_NAME = "get-dojo-leaderboard";
    const string GET_ELIGIBLE_FREEBIES_SERVICE_NAME = "get-eligible-freebies";
    const string GET_EXPLORE_LEADERBOARD_SERVICE_NAME = "get-explore-leaderboard";
    const string GET_EXPLORE_SESSIONS_SERVICE_NAME = "get-explore-sessions";
    const string GET_GYM_LIST_SERVICE_NAME = "get-gym-list";
    const string GET_GYM_OWNER_SESSIONS_SERVICE_NAME = "get-gym-owner-sessions";
    const string GET_HUNTER_LEADERBOARD_SERVICE_NAME = "get-hunter-leaderboard";
    const string GET_ITEMS_BY_ACCOUNT_SERVICE_NAME = "get-items-by-account";
    const string GET_ITEMS_BY_BASE_SERVICE_NAME = "get-items-by-base";
    const string GET_ITEMS_BY_LIST_TYPE_SERVICE_NAME = "get-items-by-list-type";
    const string GET_ITEMS_BY_TYPE_SERVICE_NAME = "get-items-by-type";
    const string GET_LEADERBOARD_SERVICE_NAME = "get-leaderboard";
    const string GET_PROGRESSION_QUESTS_SERVICE_NAME = "get-progression-quests";
    const string GET_PROGRESSION_STATUS_SERVICE_NAME = "get-progression-status";
    const string GET_TEAM_LIST_SERVICE_NAME = "get-team-list";
    const string GET_TOKEN_ACCOUNT_SERVICE_NAME = "get-token-account";
    const string GET_VALOR_LEADERBOARD_SERVICE_NAME = "get-valor-leaderboard";
    const string HARVEST_EXPLORE_SERVICE_NAME = "harvest-explore";
    const string INITIATE_ARENA_SERVICE_NAME = "initiate-arena";
    const string INITIATE_BATTLE_SERVICE_NAME = "initiate-battle";
    const string INITIATE_BOSS_RAID_ATTACK_SERVICE_NAME = "initiate-boss-raid-attack";
    const string INITIATE_EXPLORE_SERVICE_NAME = "initiate-explore";
    const string INITIATE_MASS_RESCOUTING_SERVICE_NAME = "initiate-mass-rescouting";
    const string INITIATE_MASS_SPEED_SCOUT_SERVICE_NAME = "initiate-mass-speed-scout";
    const string INITIATE_RESCOUTING_SERVICE_NAME = "initiate-rescouting";
    const string INITIATE_SCOUTING_SERVICE_NAME = "initiate-scouting";
    const string INITIATE_SPEED_SCOUT_SERVICE_NAME = "initiate-speed-scout";
    const string INITIATE_TRAINING_SERVICE_NAME = "initiate-training";
    const string LIST_ITEM_SERVICE_NAME = "list-item";
    const string LIST_SETTINGS_SERVICE_NAME = "list-settings";
    const string MERGE_SCROLL_SERVICE_NAME = "merge-scroll";
    const string MOBILE_WALLET_AUTH_POLL_SERVICE_NAME = "mobile-wallet-auth-poll";
    const string MOBILE_WALLET_AUTH_START_SERVICE_NAME = "mobile-wallet-auth-start";
    const string MORPH_PART_SERVICE_NAME = "morph-part";
    const string MOVE_EXPLORE_SERVICE_NAME = "move-explore";
    const string OPEN_BOSS_RAID_SERVICE_NAME = "open-boss-raid";
    const string PURCHASE_OFFER_SERVICE_NAME = "purchase-offer";
    const string RECEIVE_BLESSING_SERVICE_NAME = "receive-blessing";
    const string REFINE_SPIRIT_SERVICE_NAME = "refine-spirit";
    const string REFRESH_BOSS_RAID_BOARD_SERVICE_NAME = "refresh-boss-raid-board";
    const string REFRESH_BOSS_RAID_DETAIL_SERVICE_NAME = "refresh-boss-raid-detail";
    const string REFRESH_BOSS_RAID_LOBBY_SERVICE_NAME = "refresh-boss-raid-lobby";
    const string REFRESH_MY_BOSS_RAIDS_SERVICE_NAME = "refresh-my-boss-raids";
    const string RELIST_ITEM_SERVICE_NAME = "relist-item";
    const string REMOVE_EQUIP_SERVICE_NAME = "remove-equip";
    const string REMOVE_MAIL_SERVICE_NAME = "remove-mail";
    const string REORDER_TEAM_SERVICE_NAME = "reorder-team";
    const string RESET_ITEM_SERVICE_NAME = "reset-item";
    const string SALVAGE_ITEM_SERVICE_NAME = "salvage-item";
    const string SALVAGE_META_SERVICE_NAME = "salvage-meta";
    const string SALVAGE_SCROLL_SERVICE_NAME = "salvage-scroll";
    const string SESSION_CHECK_SERVICE_NAME = "session-check";
    const string SET_ARENA_DEF_TEAM_SERVICE_NAME = "set-arena-def-team";
    const string SET_DEFAULT_TEAM_SERVICE_NAME = "set-default-team";
    const string SET_DOJO_MASTER_SERVICE_NAME = "set-dojo-master";
    const string SET_TEAM_NAME_SERVICE_NAME = "set-team-name";
    const string SKY_MAVIS_QR_AUTH_SERVICE_NAME = "sky-mavis-qr-auth";
    const string TRANSFER_EXP_SERVICE_NAME = "transfer-exp";
    const string UPDATE_ENLIST_AXIE_SERVICE_NAME = "update-enlist-axie";
    const string UPDATE_PROFILE_ICON_ID_SERVICE_NAME = "update-profile-icon-id";
    const string UPDATE_TEAM_SERVICE_NAME = "update-team";
    const string UPGRADE_ITEM_SERVICE_NAME = "upgrade-item";
    const string UPGRADE_META_SERVICE_NAME = "upgrade-meta";
    const string USE_ITEM_SERVICE_NAME = "use-item";
    const string WALLET_AUTH_CHALLENGE_SERVICE_NAME = "wallet-auth-challenge";
    const string WALLET_AUTH_COMPLETE_SERVICE_NAME = "wallet-auth-complete";
    const string WAYPOINT_AUTH_SERVICE_NAME = "waypoint-auth";

    /// <summary>
    /// Number of requests admitted by WaitForThread; it is compared against MAX_THREAD.
    /// </summary>
    public int currThreadCount = 0;

    /// <summary>
    /// WaitForCollectAllGymEarningToFinish keeps yielding while this count is above zero.
    /// </summary>
    public int collectAllGymEarningRequestCount = 0;
    //*******************RESPONSES
    public EventResponse sendIdentifyEventResponse;
    /// <summary>
    /// Each call coroutine overwrites its field here with the parsed reply, or with a locally built
    /// error, before invoking the callback. Callbacks take no arguments, so they read the result
    /// from the matching field. A retried call may overwrite its field several times; the callback
    /// sees only the last attempt.
    /// </summary>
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
    public GetAccountPvpInfoResponse getAccountPvpInfoResponse;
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

    /// <summary>
    /// Raw JSON set by SetAxieResponse and SetMonsterResponse. GetMonsterList parses
    /// monsterResponseString again on every call.
    /// </summary>
    public string axieResponseString = "";
    public string monsterResponseString = "";

    /// <summary>
    /// Filled by GetAxieListFromAccount with the same list object that was passed in, not a copy.
    /// </summary>
    public List<Axie> fullAxieList;

    public List<Axie> fullMonsterList;
    
    /// <summary>
    /// Set only through SetAxieList, which stores the caller's list reference as given.
    /// </summary>
    public List<Axie> currAxieList;

    public int loadCount = 0;

    /// <summary>
    /// Passes the list to AxieDatabaseHelper.FetchDatabase and then stores that same list object as
    /// fullAxieList. The argument, the field and the return value are therefore one reference, so
    /// later edits by any holder show up in the others.
    /// </summary>
    public static List<Axie> GetAxieListFromAccount(List<Axie> rawAxieList) {
        List<Axie> axieList = rawAxieList;
        AxieDatabaseHelper.FetchDatabase(axieList);
        instance.fullAxieList = axieList;
        return instance.fullAxieList;
    }

    /// <summary>
    /// Precondition: getAccountWalletResponseWrapper must be filled down through
    /// response.data.getAccountWallet, or this throws a NullReferenceException. It returns the
    /// wallet's axie list after it has gone through GetAxieListFromAccount.
    /// </summary>
    public static List<Axie> GetAxieList() {
        GetAxieListFromAccount(instance.getAccountWalletResponseWrapper.response.data.getAccountWallet.accountAxies);
        return instance.fullAxieList;
    }
    /// <summary>
    /// Parses the stored monster JSON on each call, so SetMonsterResponse must run first. Every
    /// call builds a new list and replaces fullMonsterList with it.
    /// </summary>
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

    /// <summary>
    /// Admission gate checked once per frame. With currThreadCount at 4 a caller yields until the
    /// count drops to 3, then takes a slot by incrementing. The check and the increment run in one
    /// step with no yield between, so on Unity's main thread two waiting coroutines cannot both
    /// claim the last free slot in the same frame.
    /// </summary>
    IEnumerator WaitForThread()
    {
        while (currThreadCount >= MAX_THREAD)
        {
            yield return null;
        }

        currThreadCount += 1;
    }

    /// <summary>
    /// Does nothing unless debug logging is enabled. When enabled it logs only the HTTP method and
    /// the URL, with sensitive query values masked, and never the headers or the body.
    /// </summary>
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

    /// <summary>
    /// Runs MaskQueryValue once per sensitive key, in order. For example
    /// "...?accessToken=abc&amp;sid=9&amp;x=1" becomes
    /// "...?accessToken=&lt;redacted&gt;&amp;sid=&lt;redacted&gt;&amp;x=1".
    /// </summary>
    static string GetSanitizedApiLogUrl(string url) {
        if (string.IsNullOrEmpty(url)) {
            return string.Empty;
        }

        for (var i = 0; i < SENSITIVE_API_LOG_QUERY_KEYS.Length; i++) {
            url = MaskQueryValue(url, SENSITIVE_API_LOG_QUERY_KEYS[i]);
        }

        return url;
    }

    /// <summary>
    /// Masks every occurrence of key=value, where the value runs to the next '&amp;' or to the end
    /// of the string. The key is found as a plain substring ignoring case, with no check of the
    /// character before it, so a longer parameter name that ends in the key is masked too.
    /// </summary>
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
            // Resuming after the inserted marker keeps the loop from scanning it again and lets it
            // end. Trace for "?sid=42": keyIndex 1, valueStart 5, valueEnd 7, giving
            // "?sid=<redacted>"; searchFrom becomes 5 + 10 = 15, which equals the new length, so
            // the loop stops.
            searchFrom = valueStart + "<redacted>".Length;
        }

        return url;
    }

    /// <summary>
    /// Reads the flag once into apiDebugLogEnabled; LogApiCall checks only this cached value.
    /// </summary>
    static void InitializeApiDebugLogConfiguration() {
        apiDebugLogEnabled = ShouldUseApiDebugLog();
    }

    /// <summary>
    /// A missing key gives false and an int 1 gives true. Otherwise the string form is checked,
    /// which covers a value saved with SetString; "1" or "true" in any case is accepted, and
    /// everything else, including int 0, gives false.
    /// </summary>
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

    /// <summary>
    /// Static entry point that forwards to the instance.
    /// </summary>
    public static void RevertBaseIP() {
        instance.DoRevertBaseIP();
    }

    /// <summary>
    /// Drops any address found by CallGetDNSResolvedIP and points baseIP back at the configured
    /// host name.
    /// </summary>
    public void DoRevertBaseIP () {
        baseIP = BASE_HOST_NAME;
    }

    /// <summary>
    /// The callback runs after the lookup finishes, whether or not the lookup found an address.
    /// </summary>
    public static void GetDNSResolvedIP(UnityAction callbackAction) {
        instance.StartCoroutineCallGetDNSResolvedIP(callbackAction);
    }

    public void StartCoroutineCallGetDNSResolvedIP(UnityAction callbackAction) {
        StartCoroutine(instance.CallGetDNSResolvedIP(callbackAction));
    }

    /// <summary>
    /// For the localhost endpoint the lookup is skipped and baseIP is set to the host name.
    /// Otherwise it asks DNS_QUERY_URL for a DNS JSON answer. baseIP is replaced only when the
    /// request succeeds and the first answer's data contains a '.'; a failure, an empty Answer list
    /// or another kind of record leaves baseIP unchanged. The callback runs in every case.
    /// </summary>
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

    /// <summary>
    /// The callback gets the resource name along with the sprite, so one handler can serve several
    /// downloads running at once. The sprite is null when loading fails.
    /// </summary>
    public static void DownloadImage(string resourceName, UnityAction<string, Sprite> callbackAction) {
        instance.StartCoroutineDownloadImage(resourceName, callbackAction);
    }

    public void StartCoroutineDownloadImage(string resourceName, UnityAction<string, Sprite> callbackAction) {
        StartCoroutine(instance.CallDownloadImage(resourceName, callbackAction));
    }

    /// <summary>
    /// Fetches BASE_RESOURCE_URL plus the resource name as a texture and wraps all of it in a
    /// sprite with a centred pivot and 100 pixels per unit. Any exception while reading the texture
    /// or building the sprite is logged with the resource name, and the callback then gets null.
    /// </summary>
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

    /// <summary>
    /// Always sets the JSON content and accept types plus OS, device model, device type and app
    /// version. Session headers are added only when AxieSessionHelper has values: session id and
    /// last event when non-null, event count when 0 or more (a negative count means none), and user
    /// id when both the wallet and its userId exist.
    /// </summary>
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

    /// <summary>
    /// Carries the base64 IV for an encrypted body; CallBossRaidJsonPost sets it after encrypting.
    /// </summary>
    public static void SetIVRequestHeaders(UnityWebRequest webRequest, string iv) {
        webRequest.SetRequestHeader(IV_HEADER, iv);
    }

    /// <summary>
    /// Tracking requests get only the content type and a Basic Authorization value built from
    /// AxieSessionHelper.GetTracker(), with none of the session headers.
    /// </summary>
    public static void SetTrackingRequestHeaders(UnityWebRequest webRequest)
    {
        webRequest.SetRequestHeader(CONTENT_TYPE, APPLICATION_JSON);
        webRequest.SetRequestHeader(AUTHORIZATION_HEADER, "Basic " + AxieSessionHelper.GetTracker());
    }

    /// <summary>
    /// Copies X-Last-Event and X-Event-Count from the reply into AxieSessionHelper, so
    /// SetRequestHeaders sends them back on the next request. A missing or empty header leaves the
    /// stored value as it is. The count goes through Int32.Parse, which throws on a non-integer
    /// value; in the boss raid loops that exception lands inside their try block and becomes an
    /// error response.
    /// </summary>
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

    /// <summary>
    /// With a non-empty access token this runs CallGetAccountByToken to completion, with no
    /// callback and no isCurrent check, before returning. Without a token it returns at once.
    /// </summary>
    public IEnumerator RefreshSessionIfExpired() {
        var accessToken = AxieSessionHelper.GetAccessToken();
        if (accessToken != null && accessToken.Length > 0) {
            yield return StartCoroutine(instance.CallGetAccountByToken(accessToken, null, null));
        }
    }

    /// <summary>
    /// Yields one frame at a time until the counter reaches zero; if it is already zero it finishes
    /// immediately.
    /// </summary>
    IEnumerator WaitForCollectAllGymEarningToFinish() {
        while (collectAllGymEarningRequestCount > 0) {
            yield return null;
        }
    }

    /// <summary>
    /// True only for the exact string "4"; a null code gives false.
    /// </summary>
    static bool IsSessionExpiredResponse(string resultCode) {
        return resultCode != null && resultCode.Equals(SESSION_EXPIRED_RESULT_CODE);
    }

    static bool IsConcurrentSessionResponse(string resultCode) {
        return resultCode != null && resultCode.Equals(CONCURRENT_SESSION_RESULT_CODE);
    }

    /// <summary>
    /// Prefers the server's own JSON body when it parses and carries a resultCode, so server error
    /// codes and messages reach the caller even after an HTTP failure. Parse exceptions are
    /// swallowed. Otherwise it returns resultCode "1" with the fallback message.
    /// </summary>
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

    /// <summary>
    /// Builds a local failure of the caller's response type with resultCode "1" and a message
    /// naming the failure kind; T needs a parameterless constructor for this.
    /// </summary>
    static T BuildBossRaidErrorResponse<T>(string fallbackMessage) where T : BossRaidResponseBase, new() {
        return new T {
            resultCode = "1",
            resultMessage = fallbackMessage
        };
    }

    /// <summary>
    /// A null value becomes an empty string before escaping, so EscapeURL is never handed null and
    /// the query never contains the word null.
    /// </summary>
    static string EscapeQueryValue(string value) {
        return UnityWebRequest.EscapeURL(value ?? "");
    }

    static string BuildBossRaidAccountQuery(string accountWalletId) {
        return BuildBossRaidAccountQuery(accountWalletId, null);
    }

    /// <summary>
    /// Sends the same escaped id as both accountWalletId and id. For id "abc" and view "list" the
    /// result is "?accountWalletId=abc&amp;id=abc&amp;view=list"; a null or empty view leaves out
    /// &amp;view, and a null id gives "?accountWalletId=&amp;id=".
    /// </summary>
    static string BuildBossRaidAccountQuery(string accountWalletId, string view) {
        var escapedAccountWalletId = EscapeQueryValue(accountWalletId);
        var query = "?accountWalletId=" + escapedAccountWalletId + "&id=" + escapedAccountWalletId;
        if (!string.IsNullOrEmpty(view)) {
            query += "&view=" + EscapeQueryValue(view);
        }

        return query;
    }

    /// <summary>
    /// Shared GET loop for boss raid reads. Connection, data processing and HTTP errors store a
    /// local error response and leave success false, which triggers another attempt. A successful
    /// transfer is parsed, and an empty parse becomes "EmptyResponse". The parameterless callback
    /// runs exactly once, after the last attempt.
    /// </summary>
    IEnumerator CallBossRaidJsonGet<T>(string url, Action<T> assignResponse, UnityAction callbackAction) where T : BossRaidResponseBase, new() {
        var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if (tryCount > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The using block disposes each attempt's request before the next attempt is built.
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
                            // The response headers are read before parsing, inside the try block,
                            // so a throw there turns the reply into an "Exception" error and the
                            // loop tries again.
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

                        // A session-expired reply counts as a failure even though it parsed. The
                        // session is refreshed by access token before the next attempt; if this
                        // was the third attempt the loop ends, and the callback sees the expired
                        // reply.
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

    /// <summary>
    /// POST counterpart of CallBossRaidJsonGet with the same retry and error handling, and the body
    /// is rebuilt on each attempt. When encryptPayload is set, the payload is encrypted with the
    /// key from AxieSessionHelper.GetK(), the IV goes base64-encoded in X-IV, and the encrypted
    /// string is sent as UTF-8. Among the callers here only CallEndBossRaidAttack passes true.
    /// </summary>
    IEnumerator CallBossRaidJsonPost<T>(string serviceName, string payload, Action<T> assignResponse, UnityAction callbackAction, bool encryptPayload = false) where T : BossRaidResponseBase, new() {
        var tryCount = 0;
        var success = false;
        do {
            tryCount++;
            if (tryCount > 1) {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The URL is the service path with no query string; every parameter travels in the
            // body.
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

                // The (url, method) constructor attaches no handlers, so without these the body
                // would not be sent and the reply text could not be read.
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

    /// <summary>
    /// Overload that passes a null view, so the query has no view parameter.
    /// </summary>
    public static void RefreshBossRaidLobby(string accountWalletId, UnityAction callbackAction) {
        RefreshBossRaidLobby(accountWalletId, null, callbackAction);
    }

    public static void RefreshBossRaidLobby(string accountWalletId, string view, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshBossRaidLobby(accountWalletId, view, callbackAction));
    }

    /// <summary>
    /// GET request with the account query and an optional view; the result goes to
    /// refreshBossRaidLobbyResponse.
    /// </summary>
    IEnumerator CallRefreshBossRaidLobby(string accountWalletId, string view, UnityAction callbackAction) {
        var url = GetBaseGameServicesUrl() + REFRESH_BOSS_RAID_LOBBY_SERVICE_NAME + BuildBossRaidAccountQuery(accountWalletId, view);
        yield return CallBossRaidJsonGet<BossRaidLobbyResponse>(url, response => instance.refreshBossRaidLobbyResponse = response, callbackAction);
    }

    public static void RefreshBossRaidBoard(string accountWalletId, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshBossRaidBoard(accountWalletId, callbackAction));
    }

    /// <summary>
    /// GET request with the account query and no view; the result goes to
    /// refreshBossRaidBoardResponse.
    /// </summary>
    IEnumerator CallRefreshBossRaidBoard(string accountWalletId, UnityAction callbackAction) {
        var url = GetBaseGameServicesUrl() + REFRESH_BOSS_RAID_BOARD_SERVICE_NAME + BuildBossRaidAccountQuery(accountWalletId);
        yield return CallBossRaidJsonGet<BossRaidBoardResponse>(url, response => instance.refreshBossRaidBoardResponse = response, callbackAction);
    }

    public static void RefreshBossRaidDetail(string accountWalletId, string bossRaidId, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshBossRaidDetail(accountWalletId, bossRaidId, callbackAction));
    }

    /// <summary>
    /// Unlike the lobby and board reads, the detail is fetched by POST with a BossRaidDetailRequest
    /// JSON body.
    /// </summary>
    IEnumerator CallRefreshBossRaidDetail(string accountWalletId, string bossRaidId, UnityAction callbackAction) {
        var request = new BossRaidDetailRequest(accountWalletId, bossRaidId);
        var payload = JsonUtility.ToJson(request);
        yield return CallBossRaidJsonPost<BossRaidDetailResponse>(REFRESH_BOSS_RAID_DETAIL_SERVICE_NAME, payload, response => instance.refreshBossRaidDetailResponse = response, callbackAction);
    }

    public static void RefreshMyBossRaids(string accountWalletId, UnityAction callbackAction) {
        RefreshMyBossRaids(accountWalletId, null, callbackAction);
    }

    /// <summary>
    /// Starts the coroutine on the instance; a null view leaves the view parameter out of the
    /// query.
    /// </summary>
    public static void RefreshMyBossRaids(string accountWalletId, string view, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallRefreshMyBossRaids(accountWalletId, view, callbackAction));
    }

    IEnumerator CallRefreshMyBossRaids(string accountWalletId, string view, UnityAction callbackAction) {
        var url = GetBaseGameServicesUrl() + REFRESH_MY_BOSS_RAIDS_SERVICE_NAME + BuildBossRaidAccountQuery(accountWalletId, view);
        yield return CallBossRaidJsonGet<BossRaidMyRaidsResponse>(url, response => instance.refreshMyBossRaidsResponse = response, callbackAction);
    }

    /// <summary>
    /// The request is serialized before the coroutine starts, so changes to the request object
    /// after this call do not alter what is sent.
    /// </summary>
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

    /// <summary>
    /// Among the boss raid calls here this is the only one whose body is encrypted; see
    /// CallEndBossRaidAttack.
    /// </summary>
    public static void EndBossRaidAttack(BossRaidEndAttackRequest request, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallEndBossRaidAttack(JsonUtility.ToJson(request), callbackAction));
    }

    IEnumerator CallEndBossRaidAttack(string payload, UnityAction callbackAction) {
        yield return CallBossRaidJsonPost<BossRaidEndAttackResponse>(END_BOSS_RAID_ATTACK_SERVICE_NAME, payload, response => instance.endBossRaidAttackResponse = response, callbackAction, true);
    }

    /// <summary>
    /// Reward claims use the same BossRaidDetailRequest body as RefreshBossRaidDetail.
    /// </summary>
    public static void ClaimBossRaidReward(BossRaidDetailRequest request, UnityAction callbackAction) {
        instance.StartCoroutine(instance.CallClaimBossRaidReward(JsonUtility.ToJson(request), callbackAction));
    }

    IEnumerator CallClaimBossRaidReward(string payload, UnityAction callbackAction) {
        yield return CallBossRaidJsonPost<BossRaidClaimRewardResponse>(CLAIM_BOSS_RAID_REWARD_SERVICE_NAME, payload, response => instance.claimBossRaidRewardResponse = response, callbackAction);
    }

    /// <summary>
    /// Starts CallGetAccountByToken with a null isCurrent predicate.
    /// </summary>
    public static void GetAccountByToken(string accessToken, UnityAction callbackAction) {
        instance.StartCoroutineCallGetAccountByToken(accessToken, callbackAction);
    }

    public void StartCoroutineCallGetAccountByToken(string accessToken, UnityAction callbackAction) {
        StartCoroutine(instance.CallGetAccountByToken(accessToken, callbackAction, null));
    }

    /// <summary>
    /// Same coroutine as GetAccountByToken, but the caller's isCurrent predicate is passed through
    /// to it instead of null.
    /// </summary>
    public static void GetAccountByTokenIfCurrent(string accessToken, UnityAction callbackAction, Func<bool> isCurrent) {
        instance.StartCoroutine(instance.CallGetAccountByToken(accessToken, callbackAction, isCurrent));
    }
}
