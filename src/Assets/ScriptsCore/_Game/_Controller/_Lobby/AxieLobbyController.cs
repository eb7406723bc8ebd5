/*
 * Runs the lobby scene. On Start it checks login, client version and maintenance through the
 * settings call, downloads base game data only when the stored base version is behind, loads the
 * full account wallet into the session helpers, and then builds the team preview, the profile
 * icon, the stage-gated buttons and every sub-panel. Later server results come back through
 * callbacks that apply the new account data and call RefreshUi with a bit-flag scope; visible
 * panels are rebuilt and hidden ones are marked in dirtyScopes. Network work is wrapped in keyed
 * requests on a LobbyRequestFeedbackController, and the periodic session check in Update runs only
 * while shouldTrackSession is set and no request is pending. The store and weekly freebie entries
 * open a web page through a one-time handoff code, and coming back to the app from the freebie
 * page re-checks eligibility and reloads the account. Failed lobby loads, account reloads and
 * session checks send the player back to the main menu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using com.skymavis.reference.iap;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using System;
using System.Linq;

public class AxieLobbyController : MonoBehaviour {
    /// <summary>
    /// Seconds of unscaled time between season info refreshes in Update, so that panel is redrawn
    /// at most once a second instead of every frame.
    /// </summary>
    private const float SeasonInfoRefreshIntervalSeconds = 1f;
    /// <summary>
    /// Request keys name entries in the feedback controller. Each Begin call and its End call must
    /// use the same key, and RefreshReceiveBlessingButton asks whether the blessing key is still
    /// active.
    /// </summary>
    private const string BlessingRequestKey = "blessing.claim";
    private const string LobbyCollectAllDojoRequestKey = "dojo.collect-all";
    private const string FullAccountRefreshRequestKey = "lobby.refresh-account";
    private const string DefaultProfileIconRequestKey = "lobby.default-profile-icon";
    private const string ArenaBattleRequestKey = "lobby.arena-battle";
    private const string DojoChallengeRequestKey = "lobby.dojo-challenge";
    private const string WildBattleRequestKey = "lobby.wild-battle";
    private const string WeeklyFreebieReturnRequestKey = "lobby.weekly-freebie-return";
    /// <summary>
    /// Suffix that BuildStoreUrl adds to the auth URL unless the URL already ends with it, compared
    /// without regard to case.
    /// </summary>
    private const string StorePath = "/store";
    /// <summary>
    /// Loading bar targets between 0 and 1: 0.04 when the screen first shows, the band from 0.12 to
    /// 0.72 for the base data download, 0.86 while the account wallet is fetched, and 1 once the
    /// wallet has been applied.
    /// </summary>
    private const float LobbyLoadStartProgress = 0.04f;
    private const float LobbyLoadBaseDownloadStartProgress = 0.12f;
    private const float LobbyLoadBaseDownloadEndProgress = 0.72f;
    private const float LobbyLoadAccountSyncProgress = 0.86f;

    [Header("Safe Area")]
    public RectTransform safeArea;

    [Header("Info Panel Reference")]
    public InfoPanelController infoPanelController;

    [Header("Transition Controller Reference")]
    public AxieTransitionController axieTransitionController;

    [Header("EditTeamController")]
    public EditTeamController editTeamController;

    [Header("PrimalCoreSelectController")]
    public PrimalCoreSelectController primalCoreSelectController;

    [Header("ManaCoreSelectController")]
    public ManaCoreSelectController manaCoreSelectController;

    [Header("AxieDetailsController")]
    public AxieDetailsController axieDetailsController;

    [Header("AxieStageSelectController")]
    public AxieStageSelectController axieStageSelectController;

    [Header("InventoryController")]
    public InventoryController inventoryController;

    [Header("ForgeController")]
    public ForgeController forgeController;

    [Header("PrimalForgeController")]
    public PrimalForgeController primalForgeController;

    [Header("ManaForgeController")]
    public ManaForgeController manaForgeController;

    [Header("SpiritForgeController")]
    public SpiritForgeController spiritForgeController;

    [Header("ScrollForgeController")]
    public ScrollForgeController scrollForgeController;

    [Header("SpiritMorphController")]
    public SpiritMorphController spiritMorphController;

    [Header("Marketplace")]
    public MarketplaceSellController marketplaceSellController;
    public MarketplaceBuyController marketplaceBuyController;

    [Header("LabResearch")]
    public ForgeModeSelectController forgeModeSelectController;

    [Header("ShopController")]
    public ShopController shopController;

    [Header("DailyLoginController")]
    public DailyLoginController dailyLoginController;

    [Header("QuestController")]
    public QuestController questController;

    [Header("TransfusionController")]
    public TransfusionController transfusionController;

    [Header("SpiritTempleController")]
    public SpiritTempleController spiritTempleController;

    [Header("ArenaModeSelectController")]
    public ArenaModeSelectController arenaModeSelectController;

    [Header("ObtainedController")]
    public ObtainedController obtainedController;

    [Header("LoadingController")]
    public LoadingController loadingController;

    [Header("AirdropLeaderboardController")]
    public AirdropLeaderboardController airdropLeaderboardController;
    public ValorLeaderboardController valorLeaderboardController;
    public WildHuntLeaderboardController wildHuntLeaderboardController;
    public DojoChallengeLeaderboardController dojoChallengeLeaderboardController;
    public HunterLeaderboardController hunterLeaderboardController;

    [Header("Dojo Manage Controller")]
    public DojoManageController dojoManageController;

    [Header("Dojo Select Controller")]
    public DojoSelectionController dojoSelectionController;

    [Header("Dojo Challenge Controller")]
    public DojoChallengeController dojoChallengeController;

    [Header("Arena Leaderboard Selection")]
    public ArenaLeaderboardController arenaLeaderboardController;

    [Header("Wild Hunt Leaderboard Controller")]
    public WildExploreLeaderboardController wildExploreLeaderboardController;

    [Header("Arena History Controller")]
    public ArenaHistoryController arenaHistoryController;

    [Header("Arena Armory Controller")]
    public ArenaArmoryController arenaArmoryController;

    [Header("Part Select Controller")]
    public PartSelectController partSelectController;

    [Header("Profile Controller")]
    public ProfileController profileController;

    [Header("Dojo Mode Select Controller")]
    public DojoModeSelectController dojoModeSelectController;

    [Header("Lab Research Controller")]
    public LabResearchController labResearchController;

    [Header("Notice Board Controller")]
    public NoticeBoardController noticeBoardController;

    [Header("Season Info Controller")]
    public SeasonInfoController seasonInfoController;

    [Header("Mailbox Info Controller")]
    public MailboxController mailboxController;

    [Header("Skill Index Controller")]
    public SkillIndexController skillIndexController;

    [Header("Season Reward Manager")]
    public SeasonRewardController seasonRewardController;

    [Header("Land Explore Controller")]
    public LandExploreController landExploreController;

    [Header("Confirmation Controller")]
    public ConfirmationController confirmationController;

    [Header("Web Panel Controller")]
    public WebPanelController webPanelController;

    [Header("Boss Raid Controller")]
    public BossRaidController bossRaidController;

    /// <summary>
    /// The connecting panel and its spin animation also serve as the overlay that the request
    /// feedback controller shows for blocking work. Its title and body labels are found by child
    /// path.
    /// </summary>
    [Header("Connecting Panel")]
    public GameObject connectingPanel;
    public Animation connectingAnimation;

    [Header("Error Panel")]
    public GameObject errorPanel;

    [Header("Message Panel")]
    public GameObject messagePanel;

    [Header("Vote Us Panel")]
    public GameObject voteUsPanel;

    [Header("Error Message")]
    public TextMeshProUGUI errorText;
    public TextMeshProUGUI messageTitleText;
    public TextMeshProUGUI messageText;
    /// <summary>
    /// Found on this object or added to it by EnsureRequestFeedbackController when it is
    /// unassigned.
    /// </summary>
    public LobbyRequestFeedbackController requestFeedbackController;


    [Header("Lobby Elements")]
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI roninAddress;
    public TextMeshProUGUI blessingButtonText;
    public CanvasGroup blessingButtonGroup;
    public GameObject blessingButtonRoot;
    public Image blessingImage;
    public Sprite blessingEnabledSprite;
    public Sprite blessingDisabledSprite;
    public TextMeshProUGUI blessingCountText;
    public Image[] axieImages;

    /// <summary>
    /// Three-slot team preview. axieMixers[i] shows currAxieList[i], and axieRoots[i] is hidden
    /// when the team has fewer members. Both arrays need at least three entries because the preview
    /// loops over indexes 0 to 2.
    /// </summary>
    public AxieMixerController[] axieMixers;
    public GameObject[] axieRoots;
    public Image seasonScrollImage, eventImage;
    public Image profileImage;
    public AxieMixerController profileAxieMixer;
    public GameObject teamError;
    public TextMeshProUGUI axieCount, itemCount, slpCount, shardCount, gemCount, energyCount, badgeCount;

    /// <summary>
    /// Current team members in default-team order. Stays null until LoadDefaultTeam finds a default
    /// team or builds a team from the first three axies. SyncLobbyUI reads it without a null check.
    /// </summary>
    public List<Axie> currAxieList;
    /// <summary>
    /// Set by LoadProfileIcon or RefreshProfileSprite. SyncLobbyUI dereferences it, so
    /// LoadProfileIcon has to run before SyncLobbyUI.
    /// </summary>
    public ProfileIconBaseObj profileIcon;

    /// <summary>
    /// Set while a blessing countdown is shown. While it is set, Update calls
    /// RefreshReceiveBlessingButton every frame to redraw the remaining time.
    /// </summary>
    public bool blessingCooldown = false;
    public GameObject enlistButton;

    /// <summary>
    /// Unix timestamp at or after which Update starts a session check. When account data is applied
    /// it becomes the last login plus sessionCheckMinutes; after each active session check it
    /// becomes now plus sessionCheckMinutes.
    /// </summary>
    public long nextSessionCheckDate;
    public int sessionCheckMinutes = 1;
    public bool shouldTrackSession = false;
    /// <summary>
    /// Readable copy of nextSessionCheckDate, formatted with customFormat whenever the check date
    /// is recomputed.
    /// </summary>
    public string nextSessionCheckDateString;
    public string customFormat = "yyyy-MM-dd HH:mm:ss";
    public string lastBlessingDateString, nextBlessingDateString;
    private string defaultBlessingButtonText;
    public string minContinueDateString, nowDateString;
    public GameObject inventoryButton;
    public GameObject laboratoryButton;
    public GameObject shopButton;
    public GameObject freebieButton;
    public TextMeshProUGUI freebieButtonText;
    public GameObject auctionButton;
    public GameObject forgeButton;
    public GameObject prayButton;
    public GameObject teamButton;
    public GameObject wildHuntButton;
    public GameObject dojoButton;
    public GameObject trainingButton;
    public GameObject arenaButton;
    public GameObject wildDiscoveryButton;
    public GameObject dailyLoginButton;
    public GameObject mailButton;
    public GameObject questButton;
    public GameObject eventButton;
    public GameObject progressionQuestButton;
    public GameObject progressionQuestAlarm;
    public TextMeshProUGUI progressionQuestAlarmText;
    public GameObject eventScrollButton;
    public GameObject leaderboardButton;
    public GameObject honorPlateButton;
    public GameObject shardButton;
    public GameObject newsButton;
    public GameObject skillIndexButton;
    public GameObject seasonRewardButton;
    public GameObject valorBoardButton;

    public GameObject noticeBoardAlarm;
    public GameObject mailboxAlarm;
    public TextMeshProUGUI mailboxAlarmText;
    public GameObject axpBoostRoot;
    public TextMeshProUGUI axpBoostText;
    public GameObject xpBoostRoot;
    public TextMeshProUGUI xpBoostText;
    public GameObject shardBoostRoot;
    public TextMeshProUGUI shardBoostText;

    public GameObject tutorialHandPrefab;
    /// <summary>
    /// Bit set of LobbyUiScope flags whose panels were hidden when their data changed. RefreshUi
    /// clears each flag once that panel has been rebuilt.
    /// </summary>
    public LobbyUiScope dirtyScopes;
    /// <summary>
    /// True while a periodic or silent session/account refresh is outstanding. It stops Update from
    /// starting another check, so every success and failure path has to clear it.
    /// </summary>
    public bool sessionRefreshInProgress;
    /// <summary>
    /// Time.unscaledTime of the next season info refresh. It starts at 0, so the first Update with
    /// season data refreshes at once.
    /// </summary>
    private float nextSeasonInfoRefreshAt;
    /// <summary>
    /// Busy target held between AttemptInitiateBattle and InitiateBattle, because the confirmation
    /// dialog can delay the second call. InitiateBattle consumes it and clears it.
    /// </summary>
    private InlineBusyTarget pendingWildBattleBusyTarget;
    /// <summary>
    /// Resolved lazily by GetEventQuestController and GetQuestGuidanceController and cached for
    /// later calls.
    /// </summary>
    private EventQuestController eventQuestControllerRuntime;
    private QuestGuidanceController questGuidanceControllerRuntime;
    /// <summary>
    /// Whether the progression quest entry should show and how many rewards are waiting.
    /// DisplayButtonBasedOnStage combines these with the stage gate, and
    /// RefreshProgressionQuestAlarm combines them for the alarm badge.
    /// </summary>
    private bool progressionQuestButtonVisible;
    private int progressionQuestClaimableCount;
    /// <summary>
    /// Weekly freebie state: button visibility, whether an eligibility request is in flight and
    /// which session id it was sent for, and three flags that track leaving for the store page and
    /// coming back.
    /// </summary>
    private bool weeklyFreebieButtonVisible;
    private bool weeklyFreebieEligibilityRequestInProgress;
    private string weeklyFreebieEligibilitySid;
    private bool waitingForWeeklyFreebieReturn;
    private bool weeklyFreebieBrowserDidLoseFocus;
    private bool weeklyFreebieReturnRefreshInProgress;

    /// <summary>
    /// Opens the URL in the in-game web panel. The freebie store handoff opens through here, while
    /// the gem store opens through the transition controller.
    /// </summary>
    public void DisplayWebUrl(string url) {
        webPanelController.DisplayWebPanel(url);
    }

    /// <summary>
    /// Asks the server whether a weekly freebie can be claimed and shows the button from the
    /// answer. Without a session id the button is hidden and any pending state is dropped. A repeat
    /// call for the same session while a request is in flight is ignored, so repeated lobby
    /// refreshes send at most one request per session id at a time.
    /// </summary>
    public void RefreshWeeklyFreebieEligibility() {
        EnsureWeeklyFreebieButton();

        if (ShouldHideWeeklyFreebieEntry()) {
            weeklyFreebieEligibilitySid = null;
            weeklyFreebieEligibilityRequestInProgress = false;
            SetWeeklyFreebieEntryState(false);
            return;
        }

        string sid = AxieSessionHelper.GetSessionId();
        if (string.IsNullOrEmpty(sid)) {
            weeklyFreebieEligibilitySid = null;
            weeklyFreebieEligibilityRequestInProgress = false;
            SetWeeklyFreebieEntryState(false);
            return;
        }

        // Only a duplicate for the same sid is skipped. A different sid starts a new request, and
        // the response handler's sid check then discards the answer to the older one.
        if (weeklyFreebieEligibilityRequestInProgress && string.Equals(weeklyFreebieEligibilitySid, sid)) {
            return;
        }

        weeklyFreebieEligibilityRequestInProgress = true;
        weeklyFreebieEligibilitySid = sid;
        // The sid is stored before the call so the callback can tell whether the session changed
        // while waiting.
        APIHelper.GetEligibleFreebies(sid, CheckWeeklyFreebieEligibilityResponse);
    }

    /// <summary>
    /// Callback for the eligibility request. If the session id changed since the request was sent,
    /// the answer belongs to the old session, so a fresh request is made instead. Otherwise the
    /// button shows only when a response exists and reports a claimable freebie.
    /// </summary>
    public void CheckWeeklyFreebieEligibilityResponse() {
        weeklyFreebieEligibilityRequestInProgress = false;

        string sid = AxieSessionHelper.GetSessionId();
        if (!string.Equals(weeklyFreebieEligibilitySid, sid)) {
            RefreshWeeklyFreebieEligibility();
            return;
        }

        WeeklyFreebieEligibilityResponse response = APIHelper.instance.weeklyFreebieEligibilityResponse;
        bool visible = response != null && response.HasClaimableFreebie();
        SetWeeklyFreebieEntryState(visible);
    }

    /// <summary>
    /// Entry point of the freebie store button. It checks the session id, the access token and the
    /// store URL locally, then confirms the session with the server before any handoff code is
    /// created. Each local failure stops early, either hiding the button or showing an error.
    /// </summary>
    public void OpenWeeklyFreebieStore() {
        string sid = AxieSessionHelper.GetSessionId();
        string accountTokenId = AxieSessionHelper.GetAccessToken();
        // Logs only DescribeDebugValue summaries of the session id and token, not the raw values.
        Debug.Log("[web-handoff:game] OpenWeeklyFreebieStore start hidden=" + ShouldHideWeeklyFreebieEntry() + " sid=" + DescribeDebugValue(sid) + " accountTokenId=" + DescribeDebugValue(accountTokenId) + " authUrl=" + DescribeDebugValue(AxieSessionHelper.GetAuthUrl()));
        if (ShouldHideWeeklyFreebieEntry()) {
            SetWeeklyFreebieEntryState(false);
            return;
        }

        if (string.IsNullOrEmpty(sid)) {
            SetWeeklyFreebieEntryState(false);
            return;
        }

        if (string.IsNullOrEmpty(accountTokenId)) {
            DisplayErrorPanel("Store login is not ready. Please log in again and try once more.", false);
            return;
        }

        if (string.IsNullOrEmpty(BuildStoreUrl())) {
            DisplayStoreUrlNotReadyError();
            return;
        }

        // Continues in CheckWeeklyFreebieStoreSession once the session check returns.
        APIHelper.SessionCheck(CheckWeeklyFreebieStoreSession);
    }

    /// <summary>
    /// Session check callback for the freebie store. A missing or inactive session, or a token that
    /// disappeared in the meantime, hides the button and returns to the main menu. Otherwise a
    /// one-time web handoff code is requested for the token.
    /// </summary>
    public void CheckWeeklyFreebieStoreSession() {
        SessionCheckResponseObj response = APIHelper.instance.sessionCheckResponse;
        Debug.Log("[web-handoff:game] SessionCheck completed hasResponse=" + (response != null) + " resultCode=" + (response != null ? response.resultCode : "") + " resultMessage=" + (response != null ? response.resultMessage : "") + " authState=" + (response != null ? response.authState : "") + " isActive=" + (response != null && response.IsActive()));
        if (response == null || !response.IsActive()) {
            SetWeeklyFreebieEntryState(false);
            BackToLogin();
            return;
        }

        string accountTokenId = AxieSessionHelper.GetAccessToken();
        if (string.IsNullOrEmpty(accountTokenId)) {
            SetWeeklyFreebieEntryState(false);
            BackToLogin();
            return;
        }

        Debug.Log("[web-handoff:game] Creating web handoff accountTokenId=" + DescribeDebugValue(accountTokenId) + " sid=" + DescribeDebugValue(AxieSessionHelper.GetSessionId()));
        APIHelper.CreateWebHandoff(accountTokenId, OpenWeeklyFreebieStoreWithHandoff);
    }

    /// <summary>
    /// Receives the handoff code. An empty code shows the server's result message when there is
    /// one, or a generic error otherwise. A valid code is added to the store URL together with the
    /// session id, and the return-tracking flags are armed before the page opens, so the next loss
    /// and regain of app focus triggers a refresh.
    /// </summary>
    private void OpenWeeklyFreebieStoreWithHandoff(string code) {
        Debug.Log("[web-handoff:game] CreateWebHandoff callback code=" + DescribeDebugValue(code) + " resultCode=" + (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null ? APIHelper.instance.webHandoffResponse.resultCode : "") + " resultMessage=" + (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null ? APIHelper.instance.webHandoffResponse.resultMessage : "") + " expiresAt=" + (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null ? APIHelper.instance.webHandoffResponse.expiresAt.ToString() : ""));
        if (string.IsNullOrEmpty(code)) {
            string message = "Unable to prepare Store login. Please try again.";
            if (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null && !string.IsNullOrEmpty(APIHelper.instance.webHandoffResponse.resultMessage)) {
                message = APIHelper.instance.webHandoffResponse.resultMessage;
            }
            DisplayErrorPanel(message, false);
            return;
        }

        string freebieSid = AxieSessionHelper.GetSessionId();
        string handoffUrl = BuildStoreHandoffUrl(freebieSid, code);
        if (string.IsNullOrEmpty(handoffUrl)) {
            DisplayStoreUrlNotReadyError();
            return;
        }

        Debug.Log("[web-handoff:game] Opening Store handoff URL url=" + RedactWebHandoffUrl(handoffUrl) + " sid=" + DescribeDebugValue(freebieSid) + " code=" + DescribeDebugValue(code));
        // Order matters here: waiting is set and the lost-focus flag cleared before opening, so a
        // focus change left over from an earlier visit cannot count as this return.
        waitingForWeeklyFreebieReturn = true;
        weeklyFreebieBrowserDidLoseFocus = false;
        DisplayWebUrl(handoffUrl);
    }

    /// <summary>
    /// Appends from, sid and handoffCode query values to the store URL, each escaped with
    /// Uri.EscapeDataString, with null treated as empty. Example: store URL 'base/store' gives
    /// 'base/store?from=ingame&amp;sid=S&amp;handoffCode=C'. If the store URL already contains '?',
    /// the values are joined with '&amp;' instead.
    /// </summary>
    private string BuildStoreHandoffUrl(string sid, string code) {
        string storeUrl = BuildStoreUrl();
        if (string.IsNullOrEmpty(storeUrl)) {
            return "";
        }
        string separator = storeUrl.IndexOf('?') >= 0 ? "&" : "?";
        return storeUrl + separator + "from=ingame&sid=" + Uri.EscapeDataString(sid ?? "") + "&handoffCode=" + Uri.EscapeDataString(code ?? "");
    }

    /// <summary>
    /// Derives the store address from the auth URL: trims whitespace and trailing slashes, then
    /// appends StorePath unless it is already there. Example: 'base/' becomes 'base/store', and
    /// 'base/Store/' is returned as 'base/Store' because the suffix match ignores case. A blank
    /// auth URL gives an empty string, which callers treat as not ready.
    /// </summary>
    private string BuildStoreUrl() {
        string authUrl = AxieSessionHelper.GetAuthUrl();
        if (string.IsNullOrWhiteSpace(authUrl)) {
            return "";
        }

        string trimmed = authUrl.Trim().TrimEnd('/');
        if (trimmed.EndsWith(StorePath, StringComparison.OrdinalIgnoreCase)) {
            return trimmed;
        }

        return trimmed + StorePath;
    }

    private void DisplayStoreUrlNotReadyError() {
        DisplayErrorPanel("Store URL is not ready. Please try again later.", false);
    }

    /// <summary>
    /// Summarises a secret for logs as its length and its last six characters, or fewer if the
    /// value is shorter. Example: a 10-character value ending in 'efghij' logs as
    /// 'len=10,suffix=efghij'. Null or empty logs as '&lt;empty&gt;'.
    /// </summary>
    private string DescribeDebugValue(string value) {
        if (string.IsNullOrEmpty(value)) {
            return "<empty>";
        }
        int suffixLength = Math.Min(6, value.Length);
        return "len=" + value.Length + ",suffix=" + value.Substring(value.Length - suffixLength);
    }

    /// <summary>
    /// Masks the handoffCode and accountTokenId query values before a URL is logged.
    /// </summary>
    private string RedactWebHandoffUrl(string url) {
        if (string.IsNullOrEmpty(url)) {
            return "";
        }
        string redacted = MaskQueryValueForDebug(url, "handoffCode");
        return MaskQueryValueForDebug(redacted, "accountTokenId");
    }

    /// <summary>
    /// Replaces the value after every 'key=' occurrence, matched without case, up to the next
    /// '&amp;' or the end of the string. Example: 'x?handoffCode=abc&amp;sid=1' becomes
    /// 'x?handoffCode=&lt;redacted&gt;&amp;sid=1'. The next search starts after the inserted
    /// '&lt;redacted&gt;' text, so the replacement is not scanned again and the loop ends.
    /// </summary>
    private string MaskQueryValueForDebug(string url, string key) {
        string token = key + "=";
        int tokenIndex = url.IndexOf(token, StringComparison.OrdinalIgnoreCase);
        while (tokenIndex >= 0) {
            int valueStart = tokenIndex + token.Length;
            int valueEnd = url.IndexOf('&', valueStart);
            if (valueEnd < 0) {
                valueEnd = url.Length;
            }
            url = url.Substring(0, valueStart) + "<redacted>" + url.Substring(valueEnd);
            tokenIndex = url.IndexOf(token, valueStart + "<redacted>".Length, StringComparison.OrdinalIgnoreCase);
        }
        return url;
    }

    /// <summary>
    /// Single place that stores and applies the button's visibility. The requested state is forced
    /// to hidden whenever ShouldHideWeeklyFreebieEntry is true, and EnsureWeeklyFreebieButton also
    /// re-applies the label.
    /// </summary>
    private void SetWeeklyFreebieEntryState(bool visible) {
        weeklyFreebieButtonVisible = visible && !ShouldHideWeeklyFreebieEntry();
        EnsureWeeklyFreebieButton();
        if (freebieButton != null) {
            freebieButton.SetActive(weeklyFreebieButtonVisible);
        }
    }

    /// <summary>
    /// Global switch for the freebie entry. While it returns false, visibility depends only on the
    /// server's eligibility answer.
    /// </summary>
    private bool ShouldHideWeeklyFreebieEntry() {
        return false;
    }

    /// <summary>
    /// Makes sure the freebie button reads 'Freebie' and matches weeklyFreebieButtonVisible. Among
    /// the button's child labels, inactive ones included, the text reference becomes the first
    /// label when none is assigned, or any label that still says 'Shop'. Labels that say 'Shop', or
    /// a lone label, are renamed. Repeat calls change nothing further because renamed labels no
    /// longer match 'Shop'.
    /// </summary>
    private void EnsureWeeklyFreebieButton() {
        if (freebieButton == null) {
            return;
        }

        TextMeshProUGUI[] labels = freebieButton.GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < labels.Length; i++) {
            if (labels[i] == null) {
                continue;
            }
            if (freebieButtonText == null || labels[i].text.Equals("Shop")) {
                freebieButtonText = labels[i];
            }
            if (labels[i].text.Equals("Shop") || labels.Length == 1) {
                labels[i].text = "Freebie";
            }
        }

        if (freebieButtonText != null) {
            freebieButtonText.text = "Freebie";
        }

        freebieButton.SetActive(weeklyFreebieButtonVisible && !ShouldHideWeeklyFreebieEntry());
    }

    /// <summary>
    /// The focus and pause callbacks both feed one handler. If both fire for one app switch, the
    /// flags checked in TryRefreshWeeklyFreebieAfterBrowserReturn let only the first one start a
    /// refresh.
    /// </summary>
    void OnApplicationFocus(bool hasFocus) {
        HandleWeeklyFreebieAppActiveState(hasFocus);
    }

    void OnApplicationPause(bool pauseStatus) {
        HandleWeeklyFreebieAppActiveState(!pauseStatus);
    }

    /// <summary>
    /// Does nothing unless a store page was opened. Losing focus is recorded, and gaining it
    /// afterwards starts the return refresh. Gaining focus without an earlier loss is ignored, so
    /// opening the page without leaving the app does not count as coming back.
    /// </summary>
    private void HandleWeeklyFreebieAppActiveState(bool active) {
        if (!waitingForWeeklyFreebieReturn) {
            return;
        }

        if (!active) {
            weeklyFreebieBrowserDidLoseFocus = true;
            return;
        }

        TryRefreshWeeklyFreebieAfterBrowserReturn();
    }

    /// <summary>
    /// Runs once per store visit. Waiting is cleared and the in-progress flag set before any
    /// request, so repeated focus events stop at the guard. It shows a scene-transition blocking
    /// request, re-checks eligibility for the current session and then reloads the account. With no
    /// session it skips eligibility and goes straight to the account reload.
    /// </summary>
    private void TryRefreshWeeklyFreebieAfterBrowserReturn() {
        if (!waitingForWeeklyFreebieReturn || !weeklyFreebieBrowserDidLoseFocus || weeklyFreebieReturnRefreshInProgress) {
            return;
        }

        waitingForWeeklyFreebieReturn = false;
        weeklyFreebieReturnRefreshInProgress = true;
        BeginImmediateBlockingRequest(WeeklyFreebieReturnRequestKey);

        string sid = AxieSessionHelper.GetSessionId();
        if (ShouldHideWeeklyFreebieEntry() || string.IsNullOrEmpty(sid)) {
            weeklyFreebieEligibilitySid = null;
            weeklyFreebieEligibilityRequestInProgress = false;
            SetWeeklyFreebieEntryState(false);
            RefreshAccountAfterWeeklyFreebieReturn();
            return;
        }

        weeklyFreebieEligibilityRequestInProgress = true;
        weeklyFreebieEligibilitySid = sid;
        APIHelper.GetEligibleFreebies(sid, CheckWeeklyFreebieReturnEligibilityResponse);
    }

    /// <summary>
    /// Eligibility callback for the return path. Unlike the normal handler, it does not retry when
    /// the sid changed but hides the button instead. In every case it continues to the account
    /// reload, which ends the blocking request.
    /// </summary>
    public void CheckWeeklyFreebieReturnEligibilityResponse() {
        weeklyFreebieEligibilityRequestInProgress = false;

        string sid = AxieSessionHelper.GetSessionId();
        if (string.Equals(weeklyFreebieEligibilitySid, sid)) {
            WeeklyFreebieEligibilityResponse response = APIHelper.instance.weeklyFreebieEligibilityResponse;
            bool visible = response != null && response.HasClaimableFreebie();
            SetWeeklyFreebieEntryState(visible);
        } else {
            SetWeeklyFreebieEntryState(false);
        }

        RefreshAccountAfterWeeklyFreebieReturn();
    }

    /// <summary>
    /// Reloads the full account wallet after a store visit. With no stored wallet id, the blocking
    /// request is ended as failed and the player goes back to the main menu.
    /// </summary>
    private void RefreshAccountAfterWeeklyFreebieReturn() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet == null || string.IsNullOrEmpty(accountWallet.id)) {
            FinishWeeklyFreebieReturnRefresh(false);
            BackToLogin();
            return;
        }

        APIHelper.GetAccountWallet(accountWallet.id, true, CheckWeeklyFreebieReturnAccountResponse);
    }

    /// <summary>
    /// Applies the reloaded account, rebuilds every UI scope and closes team editing before ending
    /// the blocking request. If uncollected mail is waiting afterwards, the mailbox panel opens by
    /// itself. A failed apply returns to the main menu.
    /// </summary>
    public void CheckWeeklyFreebieReturnAccountResponse() {
        if (TryApplyAccountWalletFullData()) {
            LoadDefaultTeam();
            RefreshUi(LobbyUiScope.All);
            editTeamController.HideEditTeam();
            FinishWeeklyFreebieReturnRefresh(true);
            if (mailboxController != null && mailboxController.GetUncollectedMailCount() > 0) {
                mailboxController.DisplayMailboxPanel();
            }
        } else {
            FinishWeeklyFreebieReturnRefresh(false);
            BackToLogin();
        }
    }

    /// <summary>
    /// Clears both return flags so a later store visit starts fresh, then ends the request with the
    /// given outcome.
    /// </summary>
    private void FinishWeeklyFreebieReturnRefresh(bool success) {
        weeklyFreebieReturnRefreshInProgress = false;
        weeklyFreebieBrowserDidLoseFocus = false;
        EndRequest(WeeklyFreebieReturnRequestKey, success);
    }

    /// <summary>
    /// Shows or hides lobby entries by latestStageCleared. Thresholds run from 0 (mail, wild hunt,
    /// team) to 10 (forge, auction, valor board and others). Some entries also need a server flag;
    /// for example, the event button also needs ShouldDisplayEvent. Example: at stage 6 the shop
    /// and laboratory appear, but the dojo, which needs 7, stays hidden. The account wallet must
    /// already be loaded.
    /// </summary>
    public void DisplayButtonBasedOnStage() {
        EnsureWeeklyFreebieButton();
        int latestStageCleared = AxieSessionHelper.GetAccountWallet().AccountStat.latestStageCleared;

        if (bossRaidController != null) {
            bossRaidController.SetEntryVisible(BossRaidController.IsEntryUnlocked(latestStageCleared));
        }

        mailButton.SetActive(latestStageCleared >= 0);
        wildHuntButton.SetActive(latestStageCleared >= 0);
        teamButton.SetActive(latestStageCleared >= 0);
        shardButton.SetActive(latestStageCleared >= 1);
        dailyLoginButton.SetActive(latestStageCleared >= 1);
        blessingButtonRoot.SetActive(latestStageCleared >= 2);
        questButton.SetActive(latestStageCleared >= 3);
        seasonRewardButton.SetActive(latestStageCleared >= 3);
        if (progressionQuestButton != null) {
            // The progression quest entry needs stage 1 plus the visibility set from outside. Its
            // alarm is recomputed here because the alarm depends on that visibility.
            progressionQuestButton.SetActive(latestStageCleared >= 1 && progressionQuestButtonVisible);
            RefreshProgressionQuestAlarm();
        }
        eventButton.SetActive(latestStageCleared >= 3 && AxieSessionHelper.ShouldDisplayEvent());
        leaderboardButton.SetActive(latestStageCleared >= 4 && AxieSessionHelper.ShouldDisplayValor());
        inventoryButton.SetActive(latestStageCleared >= 5);
        shopButton.SetActive(latestStageCleared >= 6);
        // The freebie button has no stage gate; it follows only the eligibility result.
        if (freebieButton != null) {
            freebieButton.SetActive(weeklyFreebieButtonVisible && !ShouldHideWeeklyFreebieEntry());
        }
        laboratoryButton.SetActive(latestStageCleared >= 6);
        trainingButton.SetActive(latestStageCleared >= 7);
        dojoButton.SetActive(latestStageCleared >= 7);
        honorPlateButton.SetActive(latestStageCleared >= 7);
        arenaButton.SetActive(latestStageCleared >= 8);
        newsButton.SetActive(latestStageCleared >= 9);
        skillIndexButton.SetActive(latestStageCleared >= 9);
        valorBoardButton.SetActive(latestStageCleared >= 10 && AxieSessionHelper.ShouldDisplayValor());
        forgeButton.SetActive(latestStageCleared >= 10);
        eventScrollButton.SetActive(latestStageCleared >= 10);
        wildDiscoveryButton.SetActive(latestStageCleared >= 10);
        auctionButton.SetActive(latestStageCleared >= 10);

        // At stage 0 the tutorial hand prefab is created at the wild hunt button's position as a
        // child of that button.
        if (latestStageCleared == 0) {
            Instantiate(tutorialHandPrefab, wildHuntButton.transform.position, wildHuntButton.transform.rotation, wildHuntButton.transform);
        }
    }

    /// <summary>
    /// Setters for the progression quest entry. Counts below zero are stored as 0. Changing
    /// visibility re-runs the whole stage gate, while changing only the count just redraws the
    /// alarm.
    /// </summary>
    public void SetProgressionQuestButtonVisible(bool visible) {
        progressionQuestButtonVisible = visible;
        DisplayButtonBasedOnStage();
    }

    public void SetProgressionQuestEntryState(bool visible, int claimableCount) {
        progressionQuestButtonVisible = visible;
        progressionQuestClaimableCount = Mathf.Max(0, claimableCount);
        DisplayButtonBasedOnStage();
    }

    public void SetProgressionQuestClaimableCount(int claimableCount) {
        progressionQuestClaimableCount = Mathf.Max(0, claimableCount);
        RefreshProgressionQuestAlarm();
    }

    /// <summary>
    /// The alarm shows only while the entry is visible and the count is above zero. The count label
    /// is updated even when the alarm stays hidden.
    /// </summary>
    void RefreshProgressionQuestAlarm() {
        if (progressionQuestAlarm == null) {
            return;
        }

        bool shouldShow = progressionQuestButtonVisible && progressionQuestClaimableCount > 0;
        if (progressionQuestAlarmText != null) {
            progressionQuestAlarmText.text = progressionQuestClaimableCount.ToString();
        }
        progressionQuestAlarm.SetActive(shouldShow);
    }

    /// <summary>
    /// Opens the event quest panel if a controller can be found or attached.
    /// </summary>
    public void OpenProgressionQuestFromProgressEvent() {
        EventQuestController eventQuestController = GetEventQuestController();
        if (eventQuestController != null) {
            eventQuestController.DisplayEventQuestPanel();
        }
    }

    /// <summary>
    /// Finds the event quest controller once and caches it. FindObjectsOfTypeAll also returns
    /// inactive objects and prefab assets, and the scene.IsValid check keeps only instances that
    /// live in a loaded scene. If there are none, a descendant named 'GemQuestPanel' gets the
    /// component, which is added when missing. Each controller found is linked back to this lobby.
    /// Returns null when both searches fail.
    /// </summary>
    public EventQuestController GetEventQuestController() {
        if (eventQuestControllerRuntime != null) {
            return eventQuestControllerRuntime;
        }

        EventQuestController[] existingControllers = Resources.FindObjectsOfTypeAll<EventQuestController>();
        for (int i = 0; i < existingControllers.Length; i++) {
            EventQuestController controller = existingControllers[i];
            if (controller != null && controller.gameObject.scene.IsValid()) {
                eventQuestControllerRuntime = controller;
                eventQuestControllerRuntime.SetLobbyController(this);
                return eventQuestControllerRuntime;
            }
        }

        Transform eventPanel = FindDeepChildByName(transform, "GemQuestPanel");
        if (eventPanel != null) {
            eventQuestControllerRuntime = eventPanel.GetComponent<EventQuestController>();
            if (eventQuestControllerRuntime == null) {
                eventQuestControllerRuntime = eventPanel.gameObject.AddComponent<EventQuestController>();
            }
            eventQuestControllerRuntime.SetLobbyController(this);
        }

        return eventQuestControllerRuntime;
    }

    /// <summary>
    /// Uses the same search as GetEventQuestController. When no scene instance exists, it creates a
    /// new GameObject with the component under safeArea, or under this object when safeArea is
    /// unset, so the result is not null.
    /// </summary>
    public QuestGuidanceController GetQuestGuidanceController() {
        if (questGuidanceControllerRuntime != null) {
            return questGuidanceControllerRuntime;
        }

        QuestGuidanceController[] existingControllers = Resources.FindObjectsOfTypeAll<QuestGuidanceController>();
        for (int i = 0; i < existingControllers.Length; i++) {
            QuestGuidanceController controller = existingControllers[i];
            if (controller != null && controller.gameObject.scene.IsValid()) {
                questGuidanceControllerRuntime = controller;
                questGuidanceControllerRuntime.SetLobbyController(this);
                return questGuidanceControllerRuntime;
            }
        }

        GameObject guidanceRoot = new GameObject("QuestGuidanceController");
        guidanceRoot.transform.SetParent(safeArea != null ? safeArea : transform, false);
        questGuidanceControllerRuntime = guidanceRoot.AddComponent<QuestGuidanceController>();
        questGuidanceControllerRuntime.SetLobbyController(this);
        return questGuidanceControllerRuntime;
    }

    /// <summary>
    /// Closes every lobby panel whose controller is assigned. Each close is behind its own null
    /// check, so unassigned controllers are skipped.
    /// </summary>
    public void HideOpenPanelsForGuidance() {
        EventQuestController eventQuestController = GetEventQuestController();
        if (eventQuestController != null) {
            eventQuestController.HideEventQuestPanel();
        }
        if (dailyLoginController != null) {
            dailyLoginController.HideDailyLoginPanel();
        }
        if (questController != null) {
            questController.HideQuestPanel();
        }
        if (seasonRewardController != null) {
            seasonRewardController.HideSeasonRewardPanel();
        }
        if (mailboxController != null) {
            mailboxController.HideMailboxPanel();
        }
        if (editTeamController != null) {
            editTeamController.HideEditTeam();
        }
        if (profileController != null) {
            profileController.HideProfileSelect();
        }
        if (axieDetailsController != null) {
            axieDetailsController.HideAxieDetailsPanel();
        }
        if (partSelectController != null) {
            partSelectController.HidePartSelectPanel();
        }
        if (dojoModeSelectController != null) {
            dojoModeSelectController.HideDojoModeSelect();
        }
        if (dojoSelectionController != null) {
            dojoSelectionController.HideDojoSelectionPanel();
        }
        if (dojoChallengeController != null) {
            dojoChallengeController.HideDojoChallengePanel();
        }
        if (dojoManageController != null) {
            dojoManageController.HideDojoManagePanel();
        }
        if (shopController != null) {
            shopController.HideShopPanel();
        }
        if (shopController != null) {
            shopController.HidePopup();
        }
        if (inventoryController != null) {
            inventoryController.HideInventoryPanel();
        }
        if (forgeController != null) {
            forgeController.HideForgePanel();
        }
        if (primalForgeController != null) {
            primalForgeController.HideForgePanel();
        }
        if (spiritForgeController != null) {
            spiritForgeController.HideSpiritForgePanel();
        }
        if (scrollForgeController != null) {
            scrollForgeController.HideForgePanel();
        }
        if (spiritMorphController != null) {
            spiritMorphController.HideSpiritMorphPanel();
        }
        if (spiritTempleController != null) {
            spiritTempleController.HideSpiritTemple();
        }
        if (transfusionController != null) {
            transfusionController.HideTransfusion();
        }
        if (marketplaceBuyController != null) {
            marketplaceBuyController.HideMarketplaceBuyMainPanel();
        }
        if (marketplaceSellController != null) {
            marketplaceSellController.HideMarketplaceSellMainPanel();
        }
        if (forgeModeSelectController != null) {
            forgeModeSelectController.HideForgeModeSelect();
        }
        if (labResearchController != null) {
            labResearchController.HideLabResearch();
        }
        if (arenaModeSelectController != null) {
            arenaModeSelectController.HideArenaModeSelect();
        }
        if (arenaArmoryController != null) {
            arenaArmoryController.HideArenaArmory();
        }
        if (landExploreController != null) {
            landExploreController.HideLandExplorePanel();
        }
        if (noticeBoardController != null) {
            noticeBoardController.HideNoticeBoardPanel();
        }
        if (bossRaidController != null) {
            bossRaidController.HideBossRaidPanel();
        }
    }

    /// <summary>
    /// Depth-first search by exact name. Each child is tested and then searched before its next
    /// sibling, so the first match in that order wins. Returns null for a null parent or when
    /// nothing matches.
    /// </summary>
    Transform FindDeepChildByName(Transform parent, string childName) {
        if (parent == null) {
            return null;
        }

        for (int i = 0; i < parent.childCount; i++) {
            Transform child = parent.GetChild(i);
            if (child.name == childName) {
                return child;
            }

            Transform found = FindDeepChildByName(child, childName);
            if (found != null) {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Shows the loading screen at the first progress step.
    /// </summary>
    public void DisplayLoadingScreen() {
        loadingController.SetProgressTarget(LobbyLoadStartProgress, false, true);
    }

    /// <summary>
    /// The request wrappers all call LobbyRequestFeedbackController.BeginRequest, each with a
    /// different visual mode: inline mutation, panel refresh, blocking operation or scene
    /// transition. The returned bool is the controller's answer on whether the request may start,
    /// and callers such as InitiateReceiveBlessing stop when it is false. If no controller could be
    /// obtained, they return true so the work still runs.
    /// </summary>
    public bool TryBeginInlineRequest(string requestKey, InlineBusyTarget busyTarget = null) {
        EnsureRequestFeedbackController();
        if (requestFeedbackController == null) {
            return true;
        }

        return requestFeedbackController.BeginRequest(requestKey, LobbyRequestVisualMode.InlineMutation, busyTarget, this, false, false);
    }

    public bool BeginPanelRefreshRequest(string requestKey, InlineBusyTarget busyTarget = null) {
        EnsureRequestFeedbackController();
        if (requestFeedbackController == null) {
            return true;
        }

        return requestFeedbackController.BeginRequest(requestKey, LobbyRequestVisualMode.PanelRefresh, busyTarget, this, false, false);
    }

    /// <summary>
    /// Blocking requests also stop periodic session tracking until EndRequest finds no blocking
    /// request left. The escalation and immediate-overlay options pass through to the controller.
    /// </summary>
    public bool BeginBlockingRequest(string requestKey, InlineBusyTarget busyTarget = null, bool allowEscalation = true, bool showOverlayImmediately = false) {
        EnsureRequestFeedbackController();
        if (requestFeedbackController == null) {
            return true;
        }

        shouldTrackSession = false;
        return requestFeedbackController.BeginRequest(requestKey, LobbyRequestVisualMode.BlockingOperation, busyTarget, this, allowEscalation, showOverlayImmediately);
    }

    /// <summary>
    /// Scene-transition variant, used for the freebie return refresh; escalation is always allowed.
    /// </summary>
    bool BeginImmediateBlockingRequest(string requestKey, InlineBusyTarget busyTarget = null) {
        EnsureRequestFeedbackController();
        if (requestFeedbackController == null) {
            return true;
        }

        shouldTrackSession = false;
        return requestFeedbackController.BeginRequest(requestKey, LobbyRequestVisualMode.SceneTransition, busyTarget, this, true, false);
    }

    /// <summary>
    /// Ends an inline request as a success. The busy target argument is not passed on; only the key
    /// is used.
    /// </summary>
    public void EndInlineRequest(string requestKey, InlineBusyTarget busyTarget = null) {
        EndRequest(requestKey, true);
    }

    /// <summary>
    /// Ends the keyed request and turns session tracking back on only when no blocking request
    /// remains, so overlapping blocking requests keep tracking off until the last one ends.
    /// </summary>
    public void EndRequest(string requestKey, bool success = true) {
        EnsureRequestFeedbackController();
        if (requestFeedbackController != null) {
            requestFeedbackController.EndRequest(requestKey, success);
        }

        shouldTrackSession = !HasPendingBlockingRequests();
    }

    /// <summary>
    /// The dirty-scope helpers treat LobbyUiScope as bit flags. HasDirtyScope is true if any bit of
    /// the argument is set, MarkDirty ORs bits in, and ClearDirty masks them out. Example: with
    /// Items|Shop dirty, ClearDirty(Shop) leaves only Items.
    /// </summary>
    public bool HasDirtyScope(LobbyUiScope scope) {
        return (dirtyScopes & scope) != 0;
    }

    public void MarkDirty(LobbyUiScope scope) {
        dirtyScopes |= scope;
    }

    void ClearDirty(LobbyUiScope scope) {
        dirtyScopes &= ~scope;
    }

    /// <summary>
    /// Both pending checks create the feedback controller first if needed, and report false when
    /// there is still none.
    /// </summary>
    bool HasPendingInlineRequests() {
        EnsureRequestFeedbackController();
        return requestFeedbackController != null && requestFeedbackController.HasPendingRequests(LobbyRequestVisualMode.InlineMutation);
    }

    bool HasPendingBlockingRequests() {
        EnsureRequestFeedbackController();
        return requestFeedbackController != null && requestFeedbackController.HasBlockingRequests();
    }

    /// <summary>
    /// Refreshes the lobby for each flag in scope. A scope whose panel is open, or every scope when
    /// forceHidden is true, is rebuilt fully and its dirty bit cleared. Otherwise its dirty bit is
    /// set so a later call rebuilds it, and some scopes refresh only their badges or summaries now.
    /// Team and Header have no panel test and are always rebuilt. Example: Items|Shop with only the
    /// shop open rebuilds the shop and marks Items dirty.
    /// </summary>
    public void RefreshUi(LobbyUiScope scope, bool forceHidden = false) {
        if ((scope & LobbyUiScope.Team) != 0) {
            RefreshTeamUi();
            ClearDirty(LobbyUiScope.Team);
        }

        if ((scope & LobbyUiScope.Header) != 0) {
            RefreshHeaderUi();
            ClearDirty(LobbyUiScope.Header);
        }

        if ((scope & LobbyUiScope.Profile) != 0) {
            // A hidden profile panel is only marked dirty; nothing else is refreshed for it now.
            if (forceHidden || IsProfileVisible()) {
                profileController.InitializeProfileSelection();
                ClearDirty(LobbyUiScope.Profile);
            }
            else {
                MarkDirty(LobbyUiScope.Profile);
            }
        }

        if ((scope & LobbyUiScope.DailyLogin) != 0) {
            if (forceHidden || IsDailyLoginVisible()) {
                dailyLoginController.InitializeDailyLogin();
                ClearDirty(LobbyUiScope.DailyLogin);
            }
            else {
                dailyLoginController.RefreshNotificationOnly();
                MarkDirty(LobbyUiScope.DailyLogin);
            }
        }

        if ((scope & LobbyUiScope.Quests) != 0) {
            if (forceHidden || IsQuestVisible()) {
                questController.InitializeQuest();
                ClearDirty(LobbyUiScope.Quests);
            }
            else {
                questController.RefreshNotificationOnly(true);
                MarkDirty(LobbyUiScope.Quests);
            }
            // The progression quest badge is refreshed whether or not the quest panel is open.
            EventQuestController eventQuestController = GetEventQuestController();
            if (eventQuestController != null) {
                eventQuestController.RefreshProgressionQuestEntryNotification();
            }
        }

        if ((scope & LobbyUiScope.Season) != 0) {
            // Season info is refreshed in both cases; only the reward panel's rebuild depends on
            // visibility.
            RefreshSeasonInfo();
            if (forceHidden || IsSeasonVisible()) {
                seasonRewardController.InitializeSeasonReward();
                ClearDirty(LobbyUiScope.Season);
            }
            else {
                seasonRewardController.RefreshNotificationOnly();
                MarkDirty(LobbyUiScope.Season);
            }
        }

        if ((scope & LobbyUiScope.Mailbox) != 0) {
            // The mailbox badge is refreshed first in both cases.
            RefreshMailboxButtonAndAlarm();
            if (forceHidden || IsMailboxVisible()) {
                mailboxController.InitiateMailboxUIList(AxieSessionHelper.GetAccountWallet().accountMails);
                ClearDirty(LobbyUiScope.Mailbox);
            }
            else {
                MarkDirty(LobbyUiScope.Mailbox);
            }
        }

        if ((scope & LobbyUiScope.Items) != 0) {
            if (forceHidden || IsInventoryVisible()) {
                inventoryController.InitializeInventory();
                ClearDirty(LobbyUiScope.Items);
            }
            else {
                MarkDirty(LobbyUiScope.Items);
            }
        }

        if ((scope & LobbyUiScope.Shop) != 0) {
            if (forceHidden || IsShopVisible()) {
                shopController.InitializeShop();
                ClearDirty(LobbyUiScope.Shop);
            }
            else {
                MarkDirty(LobbyUiScope.Shop);
            }
        }

        if ((scope & LobbyUiScope.Forge) != 0) {
            if (forceHidden || IsAnyForgePanelVisible()) {
                RefreshForgeUi();
                ClearDirty(LobbyUiScope.Forge);
            }
            else {
                MarkDirty(LobbyUiScope.Forge);
            }
        }

        if ((scope & LobbyUiScope.Marketplace) != 0) {
            if (forceHidden || IsMarketplaceVisible()) {
                // With the marketplace open, only the visible side is rebuilt; forceHidden
                // rebuilds both. The buy side refreshes its current mode and is told whether it is
                // visible.
                bool sellVisible = marketplaceSellController != null && marketplaceSellController.marketplaceSellMainPanel != null && marketplaceSellController.marketplaceSellMainPanel.activeSelf;
                bool buyVisible = marketplaceBuyController != null && marketplaceBuyController.marketplaceBuyMainPanel != null && marketplaceBuyController.marketplaceBuyMainPanel.activeSelf;
                if (forceHidden || sellVisible) {
                    marketplaceSellController.InitializeMarketplaceSell();
                }
                if (forceHidden || buyVisible) {
                    marketplaceBuyController.RefreshCurrentMode(false, buyVisible);
                }
                ClearDirty(LobbyUiScope.Marketplace);
            }
            else {
                MarkDirty(LobbyUiScope.Marketplace);
            }
        }

        if ((scope & LobbyUiScope.Dojo) != 0) {
            if (forceHidden || IsDojoVisible()) {
                RefreshDojoUi();
                ClearDirty(LobbyUiScope.Dojo);
            }
            else {
                // When the dojo panels are hidden, the mode-select summary is still repopulated.
                dojoModeSelectController.PopulateDojoInfo();
                MarkDirty(LobbyUiScope.Dojo);
            }
        }

        if ((scope & LobbyUiScope.Explore) != 0) {
            if (forceHidden || IsExploreVisible()) {
                landExploreController.RefreshLandExplore();
                ClearDirty(LobbyUiScope.Explore);
            }
            else {
                // A hidden explore panel still updates its summary info.
                landExploreController.UpdateExploreInfo();
                MarkDirty(LobbyUiScope.Explore);
            }
        }
    }

    /// <summary>
    /// The visibility tests read activeSelf on each panel root. A missing controller or panel
    /// counts as hidden, so RefreshUi only marks that scope dirty.
    /// </summary>
    bool IsDailyLoginVisible() {
        return dailyLoginController != null && dailyLoginController.dailyLoginPanel != null && dailyLoginController.dailyLoginPanel.activeSelf;
    }

    bool IsQuestVisible() {
        return questController != null && questController.questPanel != null && questController.questPanel.activeSelf;
    }

    bool IsSeasonVisible() {
        return seasonRewardController != null && seasonRewardController.seasonRewardPanel != null && seasonRewardController.seasonRewardPanel.activeSelf;
    }

    bool IsMailboxVisible() {
        return mailboxController != null && mailboxController.mailboxPanel != null && mailboxController.mailboxPanel.activeSelf;
    }

    bool IsInventoryVisible() {
        return inventoryController != null && inventoryController.inventoryPanel != null && inventoryController.inventoryPanel.activeSelf;
    }

    bool IsShopVisible() {
        return shopController != null && shopController.shopPanel != null && shopController.shopPanel.activeSelf;
    }

    /// <summary>
    /// True when any forge-related panel is open, including lab research, spirit morph, spirit
    /// temple, transfusion and the primal enchant panel inside the primal forge controller. All of
    /// them share the Forge scope.
    /// </summary>
    bool IsAnyForgePanelVisible() {
        return (forgeController != null && forgeController.forgePanel != null && forgeController.forgePanel.activeSelf) ||
            (primalForgeController != null && primalForgeController.forgePanel != null && primalForgeController.forgePanel.activeSelf) ||
            (spiritForgeController != null && spiritForgeController.spiritForgePanel != null && spiritForgeController.spiritForgePanel.activeSelf) ||
            (scrollForgeController != null && scrollForgeController.forgePanel != null && scrollForgeController.forgePanel.activeSelf) ||
            (labResearchController != null && labResearchController.labResearchPanel != null && labResearchController.labResearchPanel.activeSelf) ||
            (spiritMorphController != null && spiritMorphController.spiritMorphPanel != null && spiritMorphController.spiritMorphPanel.activeSelf) ||
            (spiritTempleController != null && spiritTempleController.spiritTemplePanel != null && spiritTempleController.spiritTemplePanel.activeSelf) ||
            (transfusionController != null && transfusionController.transfusionPanel != null && transfusionController.transfusionPanel.activeSelf) ||
            (primalForgeController != null && primalForgeController.primalEnchantController != null && primalForgeController.primalEnchantController.rootPanel != null && primalForgeController.primalEnchantController.rootPanel.activeSelf);
    }

    bool IsProfileVisible() {
        return profileController != null && profileController.profileSelectRoot != null && profileController.profileSelectRoot.activeSelf;
    }

    bool IsMarketplaceVisible() {
        return (marketplaceSellController != null && marketplaceSellController.marketplaceSellMainPanel != null && marketplaceSellController.marketplaceSellMainPanel.activeSelf) ||
            (marketplaceBuyController != null && marketplaceBuyController.marketplaceBuyMainPanel != null && marketplaceBuyController.marketplaceBuyMainPanel.activeSelf);
    }

    bool IsDojoVisible() {
        return (dojoManageController != null && dojoManageController.dojoManagePanel != null && dojoManageController.dojoManagePanel.activeSelf) ||
            (dojoSelectionController != null && dojoSelectionController.dojoSelectionPanel != null && dojoSelectionController.dojoSelectionPanel.activeSelf) ||
            (dojoChallengeController != null && dojoChallengeController.dojoChallengePanel != null && dojoChallengeController.dojoChallengePanel.activeSelf) ||
            (dojoModeSelectController != null && dojoModeSelectController.dojoModeSelectPanel != null && dojoModeSelectController.dojoModeSelectPanel.activeSelf);
    }

    bool IsExploreVisible() {
        return landExploreController != null && landExploreController.landExplorePanel != null && landExploreController.landExplorePanel.activeSelf;
    }

    /// <summary>
    /// Team scope: reloads the default team and the preview, refreshes the stage start button,
    /// auto-retry and arena info, and re-lists axies in the team editor or the armory only when
    /// those are open.
    /// </summary>
    void RefreshTeamUi() {
        LoadDefaultTeam();
        RefreshTeamPreview();
        axieStageSelectController.RefreshStartButton();
        axieStageSelectController.RefreshAutoRetry(AxieSessionHelper.GetAutoRetry());
        arenaModeSelectController.PopulateArenaInfo();

        if (editTeamController.editTeamRoot.activeSelf) {
            editTeamController.RefreshAxieSelectionList();
        }

        if (arenaArmoryController != null && arenaArmoryController.arenaArmoryRoot != null && arenaArmoryController.arenaArmoryRoot.activeSelf) {
            arenaArmoryController.InitializeArenaArmory();
        }
    }

    /// <summary>
    /// Rebuilds every forge-related controller that is assigned, whichever of their panels is the
    /// one open.
    /// </summary>
    void RefreshForgeUi() {
        if (forgeController != null) {
            forgeController.InitializeForge();
        }
        if (primalForgeController != null) {
            primalForgeController.InitializeForge();
        }
        if (spiritForgeController != null) {
            spiritForgeController.InitiateSpiritForge();
        }
        if (scrollForgeController != null) {
            scrollForgeController.InitializeForge();
        }
        if (labResearchController != null) {
            labResearchController.InitiateLabResearch();
        }
        if (spiritMorphController != null) {
            spiritMorphController.InitializeSpiritMorphAxies();
        }
        if (spiritTempleController != null) {
            spiritTempleController.InitiateSpiritTemple();
        }
        if (transfusionController != null) {
            transfusionController.InitiateTranfusion();
        }
    }

    /// <summary>
    /// Dojo scope: the summary and the manage data are always rebuilt; the selection and challenge
    /// views only when their panels are open.
    /// </summary>
    void RefreshDojoUi() {
        if (dojoModeSelectController != null) {
            dojoModeSelectController.PopulateDojoInfo();
        }
        if (dojoManageController != null) {
            dojoManageController.InitializeDojoManage(false);
        }
        if (dojoSelectionController != null && dojoSelectionController.dojoSelectionPanel != null && dojoSelectionController.dojoSelectionPanel.activeSelf) {
            dojoSelectionController.RefreshVisibleDojoSelection();
        }
        if (dojoChallengeController != null && dojoChallengeController.dojoChallengePanel != null && dojoChallengeController.dojoChallengePanel.activeSelf) {
            dojoChallengeController.RefreshVisibleDojoChallenge();
        }
    }

    /// <summary>
    /// Header scope: name, wallet address label, profile sprite, team preview, currency counters,
    /// blessing button, news and mail badges, and boost badges. Returns early when no wallet is
    /// loaded.
    /// </summary>
    void RefreshHeaderUi() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet == null) {
            return;
        }

        playerName.text = accountWallet.nickname;
        roninAddress.text = accountWallet.roninAddress;
        RefreshProfileSprite();
        RefreshTeamPreview();
        UpdateEnergy();
        UpdateHonorPlates();
        UpdateGem();
        UpdateShard();
        RefreshReceiveBlessingButton();
        RefreshNewsButtonAndAlarm();
        RefreshMailboxButtonAndAlarm();
        RefreshBoostStatus();
    }

    /// <summary>
    /// Prefers the icon saved in the session. If none is saved, the previous profileIcon is kept,
    /// and with no icon at all the image is left as it is.
    /// </summary>
    void RefreshProfileSprite() {
        string savedProfileIconId = AxieSessionHelper.GetProfileIconId();
        if (!string.IsNullOrEmpty(savedProfileIconId)) {
            profileIcon = AxieDatabaseHelper.GetProfileIconById(savedProfileIconId);
        }
        if (profileIcon != null) {
            profileImage.sprite = ResourceHelper.LoadProfileIconSprite(profileIcon.profileIconId);
            profileImage.enabled = true;
        }
    }

    /// <summary>
    /// Draws up to three team members into the preview slots, loading the default team first if
    /// none is held. The team error marker shows when there is no default team or the team is
    /// flagged invalid.
    /// </summary>
    void RefreshTeamPreview() {
        if (currAxieList == null) {
            LoadDefaultTeam();
        }

        for (int i = 0; i < 3; i++) {
            if (currAxieList != null && i < currAxieList.Count) {
                axieMixers[i].axie = currAxieList[i];
                axieMixers[i].InitiateMix();
                axieRoots[i].SetActive(true);
            }
            else {
                axieRoots[i].SetActive(false);
            }
        }

        TeamSetupObj defaultTeam = AxieSessionHelper.GetDefaultTeam();
        if (defaultTeam != null && defaultTeam.isValid) {
            teamError.SetActive(false);
        }
        else {
            teamError.SetActive(true);
        }
    }

    /// <summary>
    /// Starts the load chain: settings, then base data or the account, then InitiatePlayerAxies.
    /// Each step starts from the previous step's callback.
    /// </summary>
    public void InitiateLoading() {
        DisplayLoadingScreen();
        APIHelper.ListSettings(CheckListSettingsAndGetAll);
    }

    /// <summary>
    /// Settings callback. Stores the client settings, then continues to InitiateGetAll only if the
    /// app version is at least the minimum client version and maintenance is off.
    /// Application.version must parse as a plain integer, or int.Parse throws. A PlayerPrefs key
    /// BYPASS_MAINTENANCE set to 1 ignores the maintenance flag. Example: version 120 with minimum
    /// 118 and flag 0 continues; with minimum 121 it returns to the main menu.
    /// </summary>
    public void CheckListSettingsAndGetAll() {
        if (APIHelper.instance.listSettingsResponse != null && APIHelper.instance.listSettingsResponse.resultCode.Equals("0")) {
            AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);

            int minClientVersion = AxieSessionHelper.GetClientMinVersion();
            int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();

            int currAppVersion = int.Parse(Application.version);

            if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1) {
                maintenanceFlag = 0;
            }

            if (currAppVersion >= minClientVersion) {
                if (maintenanceFlag == 1) {
                    BackToLogin();
                }
                else {
                    InitiateGetAll();
                }
            }
            else {
                BackToLogin();
            }

            return;
        }
        else {
            BackToLogin();
        }
    }

    /// <summary>
    /// Skips the base data download when the loaded base version is at least the one the server
    /// asks for, going straight to the account fetch at the 0.86 step. Otherwise it downloads
    /// everything, with progress reported in the 0.12 to 0.72 band.
    /// </summary>
    public void InitiateGetAll() {
        int clientBaseVersion = AxieSessionHelper.GetClientBaseVersion();
        if (AxieSessionHelper.GetBaseLoadedVersion() >= clientBaseVersion) {
            loadingController.SetProgressTarget(LobbyLoadAccountSyncProgress, false, false);
            APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true, SetAccountWalletFullData, loadingController.HideProgress);
        }
        else {
            loadingController.SetProgressTarget(LobbyLoadBaseDownloadStartProgress, false, true);
            APIHelper.GetAll(SaveBaseGetAccountWalletFull, SetLobbyBaseDownloadProgress);
        }
    }

    /// <summary>
    /// Base data callback. Stores the downloaded data and records the base version as loaded, so
    /// later loads skip the download, then fetches the account. A failed download returns to the
    /// main menu.
    /// </summary>
    public void SaveBaseGetAccountWalletFull() {
        if (APIHelper.instance.getAllResponse != null && APIHelper.instance.getAllResponse.resultCode.Equals("0")) {
            AxieDatabaseHelper.SetGetAllData(APIHelper.instance.getAllResponse.data);
            AxieSessionHelper.SetBaseLoadedVersion(AxieSessionHelper.GetClientBaseVersion());
            loadingController.HideProgress(1f);
            loadingController.SetProgressTarget(LobbyLoadAccountSyncProgress, false, false);
            APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true, SetAccountWalletFullData, loadingController.HideProgress);
        }
        else {
            BackToLogin();
        }
    }

    /// <summary>
    /// Account callback of the first load: applies the data, completes the progress bar and builds
    /// the lobby through InitiatePlayerAxies.
    /// </summary>
    public void SetAccountWalletFullData() {
        if (TryApplyAccountWalletFullData()) {
            loadingController.SetProgressTarget(1f, true, false);
            AxieSessionHelper.SetBaseLoadedVersion(AxieSessionHelper.GetClientBaseVersion());
            InitiatePlayerAxies();
        }
        else {
            BackToLogin();
        }
    }

    /// <summary>
    /// Each of these two entry points forwards unchanged to its sync counterpart.
    /// </summary>
    public void RefreshAccountAndReloadLobby() {
        RefreshAccountAndSyncLobby();
    }

    /// <summary>
    /// Visible account reload under a blocking request. SetAccountWalletFullDataAndSyncLobby ends
    /// that request with the outcome.
    /// </summary>
    public void RefreshAccountAndSyncLobby() {
        BeginBlockingRequest(FullAccountRefreshRequestKey);
        APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true, SetAccountWalletFullDataAndSyncLobby, loadingController.HideProgress);
    }

    /// <summary>
    /// Silent reload with no request overlay. sessionRefreshInProgress keeps Update from starting a
    /// session check until the callback clears it.
    /// </summary>
    public void RefreshAccountAndSyncLobbySilently() {
        sessionRefreshInProgress = true;
        APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true, SetAccountWalletFullDataAndSyncLobbySilently, loadingController.HideProgress);
    }

    public void SetAccountWalletFullDataAndReloadLobby() {
        SetAccountWalletFullDataAndSyncLobby();
    }

    /// <summary>
    /// Applies the reloaded account, rebuilds all scopes, re-checks freebie eligibility and closes
    /// team editing. On failure it ends the request as failed and returns to the main menu.
    /// </summary>
    public void SetAccountWalletFullDataAndSyncLobby() {
        if (TryApplyAccountWalletFullData()) {
            LoadDefaultTeam();
            RefreshUi(LobbyUiScope.All);
            RefreshWeeklyFreebieEligibility();
            editTeamController.HideEditTeam();
            EndRequest(FullAccountRefreshRequestKey, true);
        }
        else {
            EndRequest(FullAccountRefreshRequestKey, false);
            BackToLogin();
        }
    }

    /// <summary>
    /// Silent counterpart: instead of ending a request, it turns session tracking back on, and it
    /// clears sessionRefreshInProgress on both paths.
    /// </summary>
    public void SetAccountWalletFullDataAndSyncLobbySilently() {
        if (TryApplyAccountWalletFullData()) {
            LoadDefaultTeam();
            RefreshUi(LobbyUiScope.All);
            RefreshWeeklyFreebieEligibility();
            editTeamController.HideEditTeam();
            shouldTrackSession = true;
            sessionRefreshInProgress = false;
        }
        else {
            sessionRefreshInProgress = false;
            BackToLogin();
        }
    }

    /// <summary>
    /// Reloads the account after a morph extraction and refreshes only the header, the items and
    /// the axie cards, leaving the forge panels dirty for their next rebuild. The caller's
    /// onRefreshed runs last, and only on success.
    /// </summary>
    public void RefreshAccountAfterMorphExtraction(Action onRefreshed) {
        APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true,
            delegate {
                if (!TryApplyAccountWalletFullData()) {
                    BackToLogin();
                    return;
                }

                LoadDefaultTeam();
                RefreshAxieData();
                RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
                MarkDirty(LobbyUiScope.Forge);
                if (onRefreshed != null) {
                    onRefreshed();
                }
            }
        );
    }

    /// <summary>
    /// Copies a successful account response into the session: wallet, items, axie list, teams,
    /// profile icons and mails. It also schedules the next session check at the last login time
    /// plus sessionCheckMinutes, which with the default of 1 is one minute after last login.
    /// Returns false on a missing response, a non-zero result code or an empty wallet, and then
    /// changes nothing.
    /// </summary>
    bool TryApplyAccountWalletFullData() {
        if (APIHelper.instance.getAccountWalletResponseWrapper != null && APIHelper.instance.getAccountWalletResponseWrapper.resultCode.Equals("0") && APIHelper.instance.getAccountWalletResponseWrapper.response.data.getAccountWallet != null) {
            AccountWalletObj accountWallet = APIHelper.instance.getAccountWalletResponseWrapper.response.data.getAccountWallet;
            AxieSessionHelper.SetAccountWallet(accountWallet);
            AxieSessionHelper.SetAccountItemsList(accountWallet.accountItems);
            AxieSessionHelper.SetAxieList(APIHelper.GetAxieListFromAccount(accountWallet.accountAxies));
            AxieSessionHelper.SetTeamList(accountWallet.accountTeams);
            AxieSessionHelper.SetAccountProfileIconList(accountWallet.accountProfileIcons);
            AxieSessionHelper.SetAccountMails(accountWallet.accountMails);

            long lastLoginDateTimestamp = AxieSessionHelper.GetAccountWallet().AccountStat.lastLoginDate;
            nextSessionCheckDate = DateUtil.AddMinutesToUnixTimestamp(lastLoginDateTimestamp, sessionCheckMinutes);

            DateTime newSessionCheckDate = DateUtil.UnixTimeStampToDateTime(nextSessionCheckDate);
            nextSessionCheckDateString = newSessionCheckDate.ToString(customFormat);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Opens the arena history panel in a loading state before the request, so it appears at once.
    /// The callback fills the panel, or returns to the main menu on failure.
    /// </summary>
    public void InitiateGetArenaHistory() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (arenaHistoryController != null) {
            arenaHistoryController.DisplayArenaHistory();
            arenaHistoryController.SetLoading(true);
        }
        APIHelper.GetArenaHistory(SetGetArenaHistoryFinishLoading, AxieSessionHelper.GetAccountWallet().id);
    }

    public void SetGetArenaHistoryFinishLoading() {
        if (APIHelper.instance.getArenaHistoryResponse != null && APIHelper.instance.getArenaHistoryResponse.resultCode.Equals("0")) {
            if (arenaHistoryController != null) {
                arenaHistoryController.SetLoading(false);
            }
            arenaHistoryController.LoadArenaHistory(APIHelper.instance.getArenaHistoryResponse.data);
            arenaHistoryController.DisplayArenaHistory();
        }
        else {
            if (arenaHistoryController != null) {
                arenaHistoryController.SetLoading(false);
            }
            BackToLogin();
        }
    }

    /// <summary>
    /// The leaderboard openers share one pattern: button sound, show the panel in a loading state,
    /// then request data for the current account. Each Set...FinishLoading callback clears the
    /// loading state and loads the items, or returns to the main menu when the response fails.
    /// </summary>
    public void InitiateGetAirdropLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (airdropLeaderboardController != null) {
            airdropLeaderboardController.DisplayLeaderboard();
            airdropLeaderboardController.SetLoading(true);
        }
        APIHelper.GetAirdropLeaderboard(SetGetAirdropLeaderboardFinishLoading, AxieSessionHelper.GetAccountWallet().id);
    }

    public void InitiateGetValorLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (valorLeaderboardController != null) {
            valorLeaderboardController.DisplayLeaderboard();
            valorLeaderboardController.SetLoading(true);
        }
        APIHelper.GetValorLeaderboard(SetGetValorLeaderboardFinishLoading, AxieSessionHelper.GetAccountWallet().id);
    }

    public void InitiateGetLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (wildHuntLeaderboardController != null) {
            wildHuntLeaderboardController.DisplayLeaderboard();
            wildHuntLeaderboardController.SetLoading(true);
        }
        APIHelper.GetLeaderboard(SetGetLeaderboardFinishLoading, AxieSessionHelper.GetAccountWallet().id);
    }

    public void SetGetAirdropLeaderboardFinishLoading() {
        if (APIHelper.instance.getAirdropLeaderboardResponse != null && APIHelper.instance.getAirdropLeaderboardResponse.resultCode.Equals("0")) {
            if (airdropLeaderboardController != null) {
                airdropLeaderboardController.SetLoading(false);
            }
            airdropLeaderboardController.LoadLeaderboard(APIHelper.instance.getAirdropLeaderboardResponse.data.listAccountWallets.items);
            airdropLeaderboardController.DisplayLeaderboard();
        }
        else {
            if (airdropLeaderboardController != null) {
                airdropLeaderboardController.SetLoading(false);
            }
            BackToLogin();
        }
    }

    public void SetGetValorLeaderboardFinishLoading() {
        if (APIHelper.instance.getValorLeaderboardResponse != null && APIHelper.instance.getValorLeaderboardResponse.resultCode.Equals("0")) {
            if (valorLeaderboardController != null) {
                valorLeaderboardController.SetLoading(false);
            }
            valorLeaderboardController.LoadLeaderboard(APIHelper.instance.getValorLeaderboardResponse.data.listAccountWallets.items);
            valorLeaderboardController.DisplayLeaderboard();
        }
        else {
            if (valorLeaderboardController != null) {
                valorLeaderboardController.SetLoading(false);
            }
            BackToLogin();
        }
    }

    public void SetGetLeaderboardFinishLoading() {
        if (APIHelper.instance.getLeaderboardResponse != null && APIHelper.instance.getLeaderboardResponse.resultCode.Equals("0")) {
            if (wildHuntLeaderboardController != null) {
                wildHuntLeaderboardController.SetLoading(false);
            }
            wildHuntLeaderboardController.LoadLeaderboard(APIHelper.instance.getLeaderboardResponse.data.listAccountWallets.items);
            wildHuntLeaderboardController.DisplayLeaderboard();
        }
        else {
            if (wildHuntLeaderboardController != null) {
                wildHuntLeaderboardController.SetLoading(false);
            }
            BackToLogin();
        }
    }

    public void InitiateGetDojoLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (dojoChallengeLeaderboardController != null) {
            dojoChallengeLeaderboardController.DisplayLeaderboard();
            dojoChallengeLeaderboardController.SetLoading(true);
        }
        APIHelper.GetDojoLeaderboard(SetGetDojoLeaderboardFinishLoading, AxieSessionHelper.GetAccountWallet().id);
    }

    public void SetGetDojoLeaderboardFinishLoading() {
        if (APIHelper.instance.getDojoLeaderboardResponse != null && APIHelper.instance.getDojoLeaderboardResponse.resultCode.Equals("0")) {
            if (dojoChallengeLeaderboardController != null) {
                dojoChallengeLeaderboardController.SetLoading(false);
            }
            dojoChallengeLeaderboardController.LoadLeaderboard(APIHelper.instance.getDojoLeaderboardResponse.data.listAccountWallets.items);
            dojoChallengeLeaderboardController.DisplayLeaderboard();
        }
        else {
            if (dojoChallengeLeaderboardController != null) {
                dojoChallengeLeaderboardController.SetLoading(false);
            }
            BackToLogin();
        }
    }

    public void InitiateGetHunterLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (hunterLeaderboardController != null) {
            hunterLeaderboardController.DisplayLeaderboard();
            hunterLeaderboardController.SetLoading(true);
        }
        // Unlike the other leaderboards, the hunter request tolerates a missing session helper or
        // wallet by sending a null account id.
        AccountWalletObj accountWallet = AxieSessionHelper.instance != null ? AxieSessionHelper.GetAccountWallet() : null;
        APIHelper.GetHunterLeaderboard(SetGetHunterLeaderboardFinishLoading, accountWallet != null ? accountWallet.id : null, false);
    }

    /// <summary>
    /// The hunter callback never leaves the lobby. On any failed or partial response it passes null
    /// items to the controller and still displays it.
    /// </summary>
    public void SetGetHunterLeaderboardFinishLoading() {
        if (hunterLeaderboardController == null) {
            return;
        }

        hunterLeaderboardController.SetLoading(false);
        GetHunterLeaderboardResponse response = APIHelper.instance != null ? APIHelper.instance.getHunterLeaderboardResponse : null;
        HunterLeaderboardNodeObj[] items = null;
        if (response != null && response.resultCode == "0" && response.data != null && response.data.listAccountWallets != null) {
            items = response.data.listAccountWallets.items;
        }

        hunterLeaderboardController.LoadLeaderboard(items);
        hunterLeaderboardController.DisplayLeaderboard();
    }

    public void InitiateGetWildExploreLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (wildExploreLeaderboardController != null) {
            wildExploreLeaderboardController.DisplayLeaderboard();
            wildExploreLeaderboardController.SetLoading(true);
        }
        APIHelper.GetExploreLeaderboard(SetGetExploreLeaderboardFinishLoading, AxieSessionHelper.GetAccountWallet().id);
    }

    public void SetGetExploreLeaderboardFinishLoading() {
        if (APIHelper.instance.getExploreLeaderboardResponse != null && APIHelper.instance.getExploreLeaderboardResponse.resultCode.Equals("0")) {
            if (wildExploreLeaderboardController != null) {
                wildExploreLeaderboardController.SetLoading(false);
            }
            wildExploreLeaderboardController.LoadLeaderboard(APIHelper.instance.getExploreLeaderboardResponse.data.listAccountWallets.items);
            wildExploreLeaderboardController.DisplayLeaderboard();
        }
        else {
            if (wildExploreLeaderboardController != null) {
                wildExploreLeaderboardController.SetLoading(false);
            }
            BackToLogin();
        }
    }

    public void InitiateGetArenaLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (arenaLeaderboardController != null) {
            arenaLeaderboardController.DisplayLeaderboard();
            arenaLeaderboardController.SetLoading(true);
        }
        APIHelper.GetArenaLeaderboard(SetGetArenaLeaderboardFinishLoading, AxieSessionHelper.GetAccountWallet().id);
    }

    public void SetGetArenaLeaderboardFinishLoading() {
        if (APIHelper.instance.getArenaLeaderboardResponse != null && APIHelper.instance.getArenaLeaderboardResponse.resultCode.Equals("0")) {
            if (arenaLeaderboardController != null) {
                arenaLeaderboardController.SetLoading(false);
            }
            arenaLeaderboardController.LoadLeaderboard(APIHelper.instance.getArenaLeaderboardResponse.data.listAccountWallets.items);
            arenaLeaderboardController.DisplayLeaderboard();
        }
        else {
            if (arenaLeaderboardController != null) {
                arenaLeaderboardController.SetLoading(false);
            }
            BackToLogin();
        }
    }

    /// <summary>
    /// Shows an error message over the lobby, hiding the connecting overlay first. The enlist
    /// button appears only when showEnlist is true.
    /// </summary>
    public void DisplayErrorPanel(string errorMessage, bool showEnlist = false) {
        HideConnecting();
        errorText.text = errorMessage;
        LobbyUiTransitionUtility.Show(errorPanel);
        if (showEnlist) {
            enlistButton.SetActive(true);
        }
        else {
            enlistButton.SetActive(false);
        }
    }

    public void HideErrorPanel() {
        LobbyUiTransitionUtility.Hide(errorPanel);
    }

    /// <summary>
    /// Like the error panel, but with a title and no enlist button.
    /// </summary>
    public void DisplayMessagePanel(string title, string message) {
        HideConnecting();
        messageTitleText.text = title;
        messageText.text = message;
        LobbyUiTransitionUtility.Show(messagePanel);
    }

    public void HideMessagePanel() {
        LobbyUiTransitionUtility.Hide(messagePanel);
    }

    /// <summary>
    /// Shows the connecting overlay and pauses session tracking. The overlay is also handed to the
    /// feedback controller, so both use the same panel and labels.
    /// </summary>
    private void DisplayConnecting() {
        EnsureRequestFeedbackController();
        if (requestFeedbackController != null) {
            requestFeedbackController.ConfigureOverlay(connectingPanel, connectingAnimation, ResolveConnectingTitleText(), ResolveConnectingBodyText());
        }

        if (connectingPanel != null) {
            LobbyUiTransitionUtility.Show(connectingPanel);
        }
        if (connectingAnimation != null) {
            connectingAnimation.Play("LoadingSpin");
        }
        shouldTrackSession = false;
    }

    /// <summary>
    /// Hides the overlay, and resumes session tracking only if no blocking request is left.
    /// </summary>
    private void HideConnecting() {
        if (connectingPanel != null) {
            LobbyUiTransitionUtility.Hide(connectingPanel);
        }
        shouldTrackSession = !HasPendingBlockingRequests();
    }

    /// <summary>
    /// Finds or adds the feedback controller and sets its timing on every call: spinner after 0.15
    /// s, slow hint after 1 s, overlay escalation after 1.6 s and long-wait text after 4 s. It also
    /// gives the controller the connecting panel, so blocking requests reuse it.
    /// </summary>
    void EnsureRequestFeedbackController() {
        if (requestFeedbackController == null) {
            requestFeedbackController = GetComponent<LobbyRequestFeedbackController>();
        }
        if (requestFeedbackController == null) {
            requestFeedbackController = gameObject.AddComponent<LobbyRequestFeedbackController>();
        }

        if (requestFeedbackController != null) {
            requestFeedbackController.spinnerDelaySeconds = 0.15f;
            requestFeedbackController.slowHintDelaySeconds = 1f;
            requestFeedbackController.overlayEscalationDelaySeconds = 1.6f;
            requestFeedbackController.longWaitCopyDelaySeconds = 4f;
            requestFeedbackController.ConfigureOverlay(connectingPanel, connectingAnimation, ResolveConnectingTitleText(), ResolveConnectingBodyText());
        }
    }

    /// <summary>
    /// Looks up the overlay labels by fixed child paths; if a child is renamed these return null.
    /// </summary>
    TextMeshProUGUI ResolveConnectingTitleText() {
        if (connectingPanel == null) {
            return null;
        }

        Transform titleTransform = connectingPanel.transform.Find("PopupConnecting/Text_Title");
        return titleTransform != null ? titleTransform.GetComponent<TextMeshProUGUI>() : null;
    }

    TextMeshProUGUI ResolveConnectingBodyText() {
        if (connectingPanel == null) {
            return null;
        }

        Transform bodyTransform = connectingPanel.transform.Find("PopupConnecting/Error_Message");
        return bodyTransform != null ? bodyTransform.GetComponent<TextMeshProUGUI>() : null;
    }

    /// <summary>
    /// Counts a finished load step. When the loading controller reports that loading is finished,
    /// the base version is marked loaded and the lobby is built.
    /// </summary>
    public void LoadingIncCount() {
        loadingController.IncreaseLoadCount(1);
        if (loadingController.finishLoading) {
            AxieSessionHelper.SetBaseLoadedVersion(AxieSessionHelper.GetClientBaseVersion());
            InitiatePlayerAxies();
        }
    }

    /// <summary>
    /// Collects dojo earnings when the session helper says it is time and the inline request may
    /// start. The last-collect timestamp is recorded before the request is sent.
    /// </summary>
    public void AttemptCollectAllGymEarning() {
        if (AxieSessionHelper.IsTimeToCollect() && TryBeginInlineRequest(LobbyCollectAllDojoRequestKey)) {
            AxieSessionHelper.SetLastCollectTimestamp(DateUtil.GetCurrentUnixTimestamp());
            APIHelper.CollectAllGymEarning(AxieSessionHelper.GetAccountWallet().id, CheckCollectAllGymEarningAndDisplayObtained);
        }
    }

    /// <summary>
    /// Applies the collected shards, dojo points and honor cores, refreshes header, quests and
    /// season, and either rebuilds the open dojo manage panel or marks the dojo scope dirty. The
    /// obtained panel then lists only amounts above zero. A failed response ends the request and
    /// shows nothing.
    /// </summary>
    public void CheckCollectAllGymEarningAndDisplayObtained() {
        EndInlineRequest(LobbyCollectAllDojoRequestKey);
        if (APIHelper.instance.collectAllGymEarningResponse != null && APIHelper.instance.collectAllGymEarningResponse.resultCode.Equals("0")) {
            CollectGymEarningResponseData responseData = APIHelper.instance.collectAllGymEarningResponse.data;
            LobbyMutationHelper.ApplyDojoEarning(responseData.shardEarned, responseData.dojoPointEarned, responseData.honorCoreEarned, null, null);
            LobbyMutationHelper.ApplyCollectAllDojoEarning(AxieSessionHelper.GetLastCollectTimestamp());
            RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Season);
            dojoModeSelectController.PopulateDojoInfo();
            if (dojoManageController != null && dojoManageController.dojoManagePanel != null && dojoManageController.dojoManagePanel.activeSelf) {
                dojoManageController.InitializeDojoManage(false);
            }
            else {
                MarkDirty(LobbyUiScope.Dojo);
            }

            obtainedController.ResetObtainedList();
            if (responseData.shardEarned > 0) {
                obtainedController.SetShardObtained(responseData.shardEarned);
            }
            if (responseData.dojoPointEarned > 0) {
                obtainedController.SetDojoPointObtained(responseData.dojoPointEarned);
            }
            if (responseData.honorCoreEarned > 0) {
                obtainedController.SetHonorCoreObtained(responseData.honorCoreEarned);
            }

            obtainedController.SetTitle("Dojo Earning Collected");
            obtainedController.DisplayObtainedPanel();
        }
    }

    /// <summary>
    /// Builds the lobby after account data is applied. Team, profile icon and stage selection load
    /// before SyncLobbyUI, which reads currAxieList and profileIcon without null checks. The listed
    /// sub-panels are hidden, session tracking starts, and then come stage gating, the freebie
    /// check, the side images, dojo collection and the vote prompt. If the player came back from a
    /// boss raid, its panel opens once loading ends.
    /// </summary>
    public void InitiatePlayerAxies() {
        LoadDefaultTeam();
        LoadProfileIcon();
        LoadStageSelection();

        editTeamController.LoadSelectionAxies();
        partSelectController.InitializePartSelectionAxies();

        editTeamController.HideEditTeam();
        profileController.HideProfileSelect();
        axieDetailsController.HideAxieDetailsPanel();
        partSelectController.HidePartSelectPanel();
        dojoModeSelectController.HideDojoModeSelect();
        shopController.HideShopPanel();
        shopController.HidePopup();
        inventoryController.HideInventoryPanel();
        forgeController.HideForgePanel();
        primalForgeController.HideForgePanel();
        spiritForgeController.HideSpiritForgePanel();
        scrollForgeController.HideForgePanel();
        spiritMorphController.HideSpiritMorphPanel();
        marketplaceBuyController.HideMarketplaceBuyMainPanel();
        marketplaceSellController.HideMarketplaceSellMainPanel();
        forgeModeSelectController.HideForgeModeSelect();
        labResearchController.HideLabResearch();
        if (bossRaidController != null) {
            bossRaidController.HideBossRaidPanel();
        }
        EventQuestController eventQuestController = GetEventQuestController();
        if (eventQuestController != null) {
            eventQuestController.HideEventQuestPanel();
        }

        labResearchController.InitiateLabResearch();
        transfusionController.InitiateTranfusion();
        spiritTempleController.InitiateSpiritTemple();

        SyncLobbyUI();

        shouldTrackSession = true;

        DisplayButtonBasedOnStage();
        RefreshWeeklyFreebieEligibility();
        SetSideButtonImages();
        AttemptCollectAllGymEarning();
        CheckDisplayVoteUs();

        string returnedBossRaidId = AxieSessionHelper.ConsumeBossRaidLobbyReturn();
        if (!string.IsNullOrEmpty(returnedBossRaidId) && bossRaidController != null) {
            StartCoroutine(DisplayReturnedBossRaidWhenReady(returnedBossRaidId));
        }
    }

    /// <summary>
    /// Waits one frame at a time until the loading panel is inactive, so the raid panel does not
    /// open under the loading screen.
    /// </summary>
    IEnumerator DisplayReturnedBossRaidWhenReady(string raidId) {
        while (loadingController != null && loadingController.loadingPanel != null && loadingController.loadingPanel.activeInHierarchy) {
            yield return null;
        }

        bossRaidController.DisplayBossRaidAfterAttack(raidId);
    }

    /// <summary>
    /// The side button icons follow the current season scroll type and event type from the formula
    /// helper.
    /// </summary>
    public void SetSideButtonImages() {
        if (seasonScrollImage != null) {
            seasonScrollImage.sprite = ResourceHelper.LoadItemSprite(AxieFormulaHelper.GetSeasonScrollType());
        }
        if (eventImage != null) {
            eventImage.sprite = ResourceHelper.LoadLandIconsSprite(AxieFormulaHelper.GetEventType());
        }
    }

    public void LoadStageSelection() {
        axieStageSelectController.InitializeStageSelect();
    }

    /// <summary>
    /// Uses the session's default team: its comma-separated axie ids are resolved, skipping ids not
    /// found, and that team becomes the one being edited. The first three owned axies are used only
    /// while currAxieList is still null, that is, when there is no default team and no team was
    /// loaded earlier.
    /// </summary>
    public void LoadDefaultTeam() {
        List<Axie> axieList = AxieSessionHelper.GetAxieList();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        TeamSetupObj defTeam = AxieSessionHelper.GetDefaultTeam();

        if (defTeam != null) {
            currAxieList = RetrieveAxieByIdsOptional(defTeam.axieIds.Split(","));

            AxieSessionHelper.SetCurrentEditTeam(defTeam);
        }

        if (currAxieList == null) {
            DefaultAxieTeam(axieList);
        }
    }

    /// <summary>
    /// Resolves ids to axies and drops the ones not found. Null or fewer than three ids gives an
    /// empty list, never null. Example: ids a, b, c with b unknown gives [a, c].
    /// </summary>
    public List<Axie> RetrieveAxieByIdsOptional(string[] axieIds) {
        List<Axie> axieList = new List<Axie>();
        if (axieIds != null && axieIds.Length >= 3) {
            for (int i = 0; i < axieIds.Length; i++) {
                Axie axie = AxieSessionHelper.GetAxieById(axieIds[i]);
                if (axie != null) {
                    axieList.Add(axie);
                }
            }
        }
        return axieList;
    }

    /// <summary>
    /// Strict version: returns null unless there are at least three ids and every one of them
    /// resolves, so one unknown id rejects the whole list.
    /// </summary>
    public List<Axie> RetrieveAxieByIds(string[] axieIds) {
        List<Axie> axieList = new List<Axie>();
        if (axieIds != null && axieIds.Length >= 3) {
            for (int i = 0; i < axieIds.Length; i++) {
                Axie axie = AxieSessionHelper.GetAxieById(axieIds[i]);
                if (axie != null) {
                    axieList.Add(axie);
                }
                else {
                    return null;
                }
            }
        }
        else {
            return null;
        }
        return axieList;
    }

    /// <summary>
    /// Builds a team from the first three axies. If those ids do not all resolve, the lobby returns
    /// to the main menu.
    /// </summary>
    public void DefaultAxieTeam(List<Axie> axieList) {
        string[] axieIds = DefaultAxieIds(axieList);
        currAxieList = RetrieveAxieByIds(axieIds);

        if (currAxieList == null) {
            BackToLogin();
        }
    }

    /// <summary>
    /// Takes the first three axie ids and saves them to PlayerPrefs. With fewer than three axies
    /// the array is returned with null entries and nothing is saved.
    /// </summary>
    public string[] DefaultAxieIds(List<Axie> axieList) {
        string[] axieIds = new string[3];
        if (axieList.Count >= 3) {
            axieIds[0] = axieList[0].id;
            axieIds[1] = axieList[1].id;
            axieIds[2] = axieList[2].id;
            AxieSessionHelper.SetPlayerPrefsAxieIds(axieIds);
        }
        return axieIds;
    }

    /// <summary>
    /// Picks a random icon id with equal chances. Random.Range with int arguments excludes the
    /// upper bound, so every index from 0 to Count-1 can come up. The list must not be empty.
    /// </summary>
    public static string GetRandomProfileIcon() {
        List<ProfileIconBaseObj> profileIconList = AxieDatabaseHelper.GetGlobalProfileIconList();
        int randId = UnityEngine.Random.Range(0, profileIconList.Count);
        return profileIconList[randId].profileIconId;
    }

    /// <summary>
    /// Ensures a valid profile icon. When none is saved, or the saved id is no longer in the
    /// database, a random icon is chosen, saved locally and sent to the server under a blocking
    /// request without escalation.
    /// </summary>
    public void LoadProfileIcon() {
        bool updateDefaultProfileIcon = false;
        string savedProfileIconId = AxieSessionHelper.GetProfileIconId();
        if (savedProfileIconId == null || savedProfileIconId.Equals("")) {
            savedProfileIconId = GetRandomProfileIcon();
            updateDefaultProfileIcon = true;
        }
        else {
            profileIcon = AxieDatabaseHelper.GetProfileIconById(savedProfileIconId);
            if (profileIcon == null) {
                savedProfileIconId = GetRandomProfileIcon();
                updateDefaultProfileIcon = true;
            }
        }

        if (updateDefaultProfileIcon) {
            profileIcon = AxieDatabaseHelper.GetProfileIconById(savedProfileIconId);
            AxieSessionHelper.SetProfileIconId(profileIcon.profileIconId);
            BeginBlockingRequest(DefaultProfileIconRequestKey, null, false);
            APIHelper.UpdateProfileIconId(AxieSessionHelper.GetAccountWallet().id, profileIcon.profileIconId, OnDefaultProfileIconSaved);
        }
    }

    void OnDefaultProfileIconSaved() {
        EndRequest(DefaultProfileIconRequestKey, true);
    }

    /// <summary>
    /// Opens the enlist page outside the app and leaves the lobby for the main menu.
    /// </summary>
    public void OpenEnlistAxie() {
        Application.OpenURL("https://www.enlist-portal.example/");
        BackToLogin();
    }

    /// <summary>
    /// Shows energy as remaining over limit. Example: a limit of 20 with 5 used today shows
    /// '15/20'.
    /// </summary>
    public void UpdateEnergy() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        int dailyCount = accountWallet.AccountStat.dailyEnergyCount;
        int energyMax = accountWallet.energyLimit;
        int energyAvailable = energyMax - dailyCount;
        energyCount.text = energyAvailable.ToString() + "/" + energyMax.ToString();
    }

    public void UpdateHonorPlates() {
        int count = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge);
        badgeCount.text = count.ToString();
    }

    public void UpdateGem() {
        gemCount.text = AxieSessionHelper.GetAccountWallet().gemAmount.ToString();
    }

    public void UpdateShard() {
        shardCount.text = AxieSessionHelper.GetAccountWallet().shardAmount.ToString();
    }

    /// <summary>
    /// Full first draw of the lobby: header values, team preview, profile icon and counters, then
    /// initialises every sub-panel and badge. The slpCount label is always set to '0' here. Needs a
    /// loaded wallet, currAxieList, a default team and profileIcon.
    /// </summary>
    public void SyncLobbyUI() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();

        playerName.text = accountWallet.nickname;
        roninAddress.text = accountWallet.roninAddress;

        for (int i = 0; i < 3; i++) {
            if (i < currAxieList.Count) {
                axieMixers[i].axie = currAxieList[i];
                axieMixers[i].InitiateMix();
                axieRoots[i].SetActive(true);
            }
            else {
                axieRoots[i].SetActive(false);
            }
        }

        profileImage.sprite = ResourceHelper.LoadProfileIconSprite(profileIcon.profileIconId);
        profileImage.enabled = true;

        if (AxieSessionHelper.GetDefaultTeam().isValid) {
            teamError.SetActive(false);
        }
        else {
            teamError.SetActive(true);
        }

        slpCount.text = "0";

        UpdateEnergy();
        UpdateHonorPlates();
        UpdateGem();
        UpdateShard();

        profileController.InitializeProfileSelection();
        dojoModeSelectController.PopulateDojoInfo();
        labResearchController.RefreshResearchStatus();
        // The transfusion panel is rebuilt fully when open and only refreshed otherwise.
        if (transfusionController.transfusionPanel.activeSelf) {
            transfusionController.InitiateTranfusion();
        }
        else {
            transfusionController.RefreshTransfusionPanel();
        }
        spiritTempleController.InitiateSpiritTemple();

        shopController.InitializeShop();

        dailyLoginController.InitializeDailyLogin();

        questController.InitializeQuest();
        EventQuestController eventQuestController = GetEventQuestController();
        if (eventQuestController != null) {
            eventQuestController.InitializeEventQuestEntry();
        }

        inventoryController.InitializeInventory();

        forgeController.InitializeForge();
        primalForgeController.InitializeForge();
        spiritForgeController.InitiateSpiritForge();
        scrollForgeController.InitializeForge();

        spiritMorphController.InitializeSpiritMorphAxies();

        marketplaceSellController.InitializeMarketplaceSell();
        marketplaceBuyController.RefreshStickyItem();

        arenaModeSelectController.PopulateArenaInfo();
        arenaArmoryController.InitializeArenaArmory();

        axieStageSelectController.RefreshStartButton();

        seasonRewardController.InitializeSeasonReward();

        landExploreController.UpdateExploreInfo();

        RefreshReceiveBlessingButton();

        noticeBoardController.InitiateNewsUIList(AxieDatabaseHelper.GetNewsList());
        mailboxController.InitiateMailboxUIList(AxieSessionHelper.GetAccountWallet().accountMails);

        RefreshNewsButtonAndAlarm();
        RefreshMailboxButtonAndAlarm();
        RefreshBoostStatus();

        if (editTeamController.editTeamRoot.activeSelf) {
            editTeamController.RefreshAxieSelectionList();
        }
    }

    /// <summary>
    /// The news badge shows while the notice board reports unread items.
    /// </summary>
    public void RefreshNewsButtonAndAlarm() {
        if (noticeBoardController.HasUnreadNews()) {
            noticeBoardAlarm.SetActive(true);
        }
        else {
            noticeBoardAlarm.SetActive(false);
        }
    }

    /// <summary>
    /// The mail badge shows the number of uncollected mails and hides at zero.
    /// </summary>
    public void RefreshMailboxButtonAndAlarm() {
        int uncollectedMailCount = mailboxController.GetUncollectedMailCount();

        if (uncollectedMailCount > 0) {
            mailboxAlarmText.text = uncollectedMailCount.ToString();
            mailboxAlarm.SetActive(true);
        }
        else {
            mailboxAlarm.SetActive(false);
        }
    }

    public void RefreshAxieData() {
        editTeamController.RefreshAxieCards();
    }

    /// <summary>
    /// Starts an arena battle under a blocking request. On success the request is not ended here;
    /// the lobby is left for the Battle scene. Only failures end it and show the server's message.
    /// </summary>
    public void InitiateArena(InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        InitiateArenaRequest request = new InitiateArenaRequest();

        InitiateArenaRequestData requestData = new InitiateArenaRequestData(accountWallet.id);
        request.data = requestData;

        BeginBlockingRequest(ArenaBattleRequestKey, busyTarget);
        APIHelper.InitiateArena(request, CheckAndLoadArenaBattle);
    }

    public void CheckAndLoadArenaBattle() {
        if (APIHelper.instance.initiateArenaResponse != null && APIHelper.instance.initiateArenaResponse.resultCode.Equals("0")) {
            AxieSessionHelper.SetArena();
            AxieSessionHelper.SetBattleSession(APIHelper.instance.initiateArenaResponse.data.battleSession);
            AxieSessionHelper.SetOffArenaProfile(APIHelper.instance.initiateArenaResponse.data.offTeamPlayer);
            AxieSessionHelper.SetDefArenaProfile(APIHelper.instance.initiateArenaResponse.data.defTeamPlayer);
            AxieSessionHelper.SetModes(APIHelper.instance.initiateArenaResponse.data.modes);
            LoadBattle();
        }
        else {
            EndRequest(ArenaBattleRequestKey, false);
            DisplayErrorPanel(APIHelper.instance.initiateArenaResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// Dojo challenge with one chosen axie: the axie id goes into the request and is also stored in
    /// the session as the solo axie.
    /// </summary>
    public void InitiateChallengeDojoSolo(string axieId, InlineBusyTarget busyTarget = null) { // dojo challenge solo
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        GymObj selectedGym = AxieSessionHelper.GetTrainingGym();
        ChallengeDojoRequest request = new ChallengeDojoRequest();
        ChallengeDojoRequestData requestData = new ChallengeDojoRequestData(accountWallet.id, selectedGym.id, axieId);
        request.data = requestData;

        AxieSessionHelper.SetSoloAxieId(axieId);

        BeginBlockingRequest(DojoChallengeRequestKey, busyTarget);
        APIHelper.ChallengeDojo(request, CheckAndLoadChallengeDojo);
    }

    public void InitiateChallengeDojo() { // dojo challenge without solo axie
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        GymObj selectedGym = AxieSessionHelper.GetTrainingGym();
        ChallengeDojoRequest request = new ChallengeDojoRequest();
        ChallengeDojoRequestData requestData = new ChallengeDojoRequestData(accountWallet.id, selectedGym.id);
        request.data = requestData;

        BeginBlockingRequest(DojoChallengeRequestKey);
        APIHelper.ChallengeDojo(request, CheckAndLoadChallengeDojo);
    }

    /// <summary>
    /// On success, the returned gym is passed to the database helper and stored as the training
    /// gym, together with the attacking team and the modes, before the battle scene loads.
    /// </summary>
    public void CheckAndLoadChallengeDojo() {
        if (APIHelper.instance.challengeDojoResponse != null && APIHelper.instance.challengeDojoResponse.resultCode.Equals("0")) {
            AxieSessionHelper.SetDojo();
            AxieSessionHelper.SetBattleSession(APIHelper.instance.challengeDojoResponse.data.battleSession);

            List<GymObj> gymObjList = new List<GymObj>();
            gymObjList.Add(APIHelper.instance.challengeDojoResponse.data.gym);
            AxieDatabaseHelper.FetchDatabase(gymObjList);

            AxieSessionHelper.SetTrainingGym(APIHelper.instance.challengeDojoResponse.data.gym);
            AxieSessionHelper.SetDojoOffTeam(APIHelper.instance.challengeDojoResponse.data.offTeam);
            AxieSessionHelper.SetModes(APIHelper.instance.challengeDojoResponse.data.modes);
            LoadBattle();
        }
        else {
            EndRequest(DojoChallengeRequestKey, false);
            DisplayErrorPanel(APIHelper.instance.challengeDojoResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// Spar against a dojo. When the challenge panel has a gym selected, the player first picks an
    /// axie in a popup; otherwise the spar starts at once.
    /// </summary>
    public void InitiateSparDojo() {
        if (dojoChallengeController != null && dojoChallengeController.selectedGymRef != null) {
            dojoChallengeController.DisplaySparAxieSelectionPopup();
            return;
        }

        StartSparDojoBattle();
    }

    public void InitiateSparDojoSolo(string axieId, InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AxieSessionHelper.SetSoloAxieId(axieId);
        StartSparDojoBattle();
    }

    /// <summary>
    /// Spar battles run without a server battle session. The selected gym's next challenge time is
    /// set locally to now plus its challenge lock in minutes.
    /// </summary>
    void StartSparDojoBattle() {
        AxieSessionHelper.SetSparDojo();

        GymObj selectedGym = AxieSessionHelper.GetTrainingGym();
        int challengeLockMinute = selectedGym.gymBaseObj.challengeLock;
        long nextChallengeTimestamp = DateUtil.AddMinutesToUnixTimestamp(DateUtil.ConvertDateTimeToUnixTimestamp(DateTime.UtcNow), challengeLockMinute);
        selectedGym.nextChallengeDate = nextChallengeTimestamp;

        AxieSessionHelper.SetBattleSession(null);
        LoadBattle();
    }

    public void InitiateSparArena() {
        AxieSessionHelper.SetSparArena();

        AxieSessionHelper.SetBattleSession(null);
        LoadBattle();
    }

    /// <summary>
    /// Wild hunt start. With energy left, it asks for confirmation only when the multiplier is
    /// above 1; with none, it asks whether to battle without rewards. The busy target is stored
    /// because InitiateBattle may run later from the dialog.
    /// </summary>
    public void AttemptInitiateBattle(InlineBusyTarget busyTarget = null) {
        pendingWildBattleBusyTarget = busyTarget;
        if (AxieSessionHelper.GetAvailableEnergy() > 0) {
            int multiplier = GetMultiplier();

            if (multiplier > 1) {
                confirmationController.GetConfirmation("Battle with Multiplier x" + multiplier + "?", InitiateBattle);
            }
            else {
                InitiateBattle();
            }
        }
        else {
            confirmationController.GetConfirmation("Proceed with no Rewards?", InitiateBattle);
        }
    }

    /// <summary>
    /// Battle multiplier. The saved auto-retry value counts only when premium auto battle is
    /// enabled, otherwise it is 1, and the result is clamped between 1 and the available energy.
    /// Example: auto-retry 5 with 3 energy gives 3. With 0 energy, Mathf.Clamp tests the lower
    /// bound and then the upper one, so the result is 0.
    /// </summary>
    int GetMultiplier() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        int autoRetryValue = AxieSessionHelper.GetAutoRetry();
        AccountStatObj accountStat = accountWallet.AccountStat;

        int availableEnergy = AxieSessionHelper.GetAvailableEnergy();

        autoRetryValue = accountStat.autoBattlePremiumEnabled > 0 ? autoRetryValue : 1;

        autoRetryValue = Mathf.Clamp(autoRetryValue, 1, availableEnergy);

        return autoRetryValue;
    }

    /// <summary>
    /// Sends the wild hunt request for the current stage with a multiplier computed now, so energy
    /// changes since the prompt are taken into account.
    /// </summary>
    public void InitiateBattle() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        AxieStage currAxieStage = AxieSessionHelper.GetAxieStage();
        int multiplier = GetMultiplier();

        InitiateBattleRequest request = new InitiateBattleRequest();
        InitiateBattleRequestData requestData = new InitiateBattleRequestData(accountWallet.id, currAxieStage.id, multiplier);
        request.data = requestData;

        InlineBusyTarget busyTarget = pendingWildBattleBusyTarget;
        pendingWildBattleBusyTarget = null;
        BeginBlockingRequest(WildBattleRequestKey, busyTarget);
        APIHelper.InitiateBattle(request, CheckAndLoadBattle);
    }

    /// <summary>
    /// On success the auto-retry setting is reset to 0 before the battle scene loads.
    /// </summary>
    public void CheckAndLoadBattle() {
        if (APIHelper.instance.initiateBattleResponse != null && APIHelper.instance.initiateBattleResponse.resultCode.Equals("0")) {
            AxieSessionHelper.SetAutoRetry(0);
            AxieSessionHelper.SetWildHunt();
            AxieSessionHelper.SetBattleSession(APIHelper.instance.initiateBattleResponse.data.battleSession);
            LoadBattle();
        }
        else {
            EndRequest(WildBattleRequestKey, false);
            DisplayErrorPanel(APIHelper.instance.initiateBattleResponse.resultMessage, false);
        }
    }

    public void LoadBattle() {
        axieTransitionController.LoadScene("Battle");
    }

    /// <summary>
    /// Reloads the lobby scene with the loaded base version set to -1, so the next load downloads
    /// base data again.
    /// </summary>
    public void ReloadLobby() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AxieSessionHelper.SetBaseLoadedVersion(-1);
        axieTransitionController.LoadScene("Lobby");
    }

    public void BackToLogin() {
        axieTransitionController.LoadScene("MainMenu");
    }

    /// <summary>
    /// Fills the parent while insetting the safe area 100 units from the left and right edges;
    /// SetNoSafeArea removes the inset.
    /// </summary>
    public void SetSafeArea() {
        safeArea.anchorMin = new Vector2(0, 0);
        safeArea.anchorMax = new Vector2(1, 1);

        safeArea.offsetMin = new Vector2(100, 0);
        safeArea.offsetMax = new Vector2(-100, 0);
    }

    public void SetNoSafeArea() {
        safeArea.anchorMin = new Vector2(0, 0);
        safeArea.anchorMax = new Vector2(1, 1);

        safeArea.offsetMin = new Vector2(0, 0);
        safeArea.offsetMax = new Vector2(0, 0);
    }

    /// <summary>
    /// Frees unused assets and runs a garbage collection as the lobby starts, and keeps the screen
    /// awake. It also prepares the feedback controller, the panel transitions and the freebie
    /// button, which stays hidden until eligibility has been checked.
    /// </summary>
    private void Awake() {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        if (Screen.sleepTimeout != SleepTimeout.NeverSleep) {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        EnsureRequestFeedbackController();
        EnsureLobbyRuntimeUi();
        EnsureWeeklyFreebieButton();
        SetWeeklyFreebieEntryState(false);
    }

    /// <summary>
    /// Restores normal time scale, then loads the lobby for a logged-in session or returns to the
    /// main menu.
    /// </summary>
    private void Start() {
        SetNoSafeArea();
        EnsureRequestFeedbackController();

        Time.timeScale = 1;

        if (AxieSessionHelper.instance.loggedIn) {
            DisplayLoadingScreen();
            InitiateLoading();
        }
        else {
            BackToLogin();
        }
    }

    /// <summary>
    /// Adds up boosts from the active blessing and from timed boosts that have not expired and have
    /// a positive multiplier. Values are fractions shown with the percent format. Example: 0.1 from
    /// the blessing plus 0.15 timed shows '+25%'. Here each badge is only switched on, when its
    /// total is above zero.
    /// </summary>
    public void RefreshBoostStatus() {
        AtiaBlessingStatusObj blessingStat = AxieSessionHelper.GetAccountWallet().blessingStatus;
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        float axpBoost = 0;
        float xpBoost = 0;
        float shardBoost = 0;

        if (blessingStat.currentlyActivated) {
            // AXP from the blessing counts only when the formula helper enables it, while the
            // shard boost counts whenever the blessing is active.
            if (AxieFormulaHelper.GetBoosAxpAtia()) {
                axpBoost += BoostHelper.GetAxpBoost(blessingStat.streak);
            }

            shardBoost += BoostHelper.GetShardBoost(blessingStat.streak);
        }

        long currentTimestamp = DateUtil.GetCurrentUnixTimestamp();

        if (accountStat.expBoostEndDate > currentTimestamp && accountStat.expMultiplier > 0) {
            xpBoost += accountStat.expMultiplier;
        }
        if (accountStat.axpBoostEndDate > currentTimestamp && accountStat.axpMultiplier > 0) {
            axpBoost += accountStat.axpMultiplier;
        }
        if (accountStat.shardBoostEndDate > currentTimestamp && accountStat.shardMultiplier > 0) {
            shardBoost += accountStat.shardMultiplier;
        }

        if (axpBoost > 0) {
            axpBoostText.text = String.Format("+{0:0%}", axpBoost);
            axpBoostRoot.SetActive(true);
        }

        if (shardBoost > 0) {
            shardBoostText.text = String.Format("+{0:0%}", shardBoost);
            shardBoostRoot.SetActive(true);
        }

        if (xpBoost > 0) {
            xpBoostText.text = String.Format("+{0:0%}", xpBoost);
            xpBoostRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Season info is shown only from stage 10 on.
    /// </summary>
    public void RefreshSeasonInfo() {
        if (AxieSessionHelper.GetAccountWallet().AccountStat.latestStageCleared >= 10) {
            seasonInfoController.RefreshSeasonInfo();
        }
        else {
            seasonInfoController.HideSeasonInfo();
        }
    }

    /// <summary>
    /// Draws the blessing button state. It does nothing while the blessing request runs or while
    /// the label shows the '...' busy text, so the busy state is not overwritten. Cases: if the
    /// blessing is available, the button shows PRAY. If it is active but waiting, it shows PRAY
    /// once the next date has passed; otherwise it shows a disabled countdown and starts per-frame
    /// redraws. If it is not active, it shows a disabled 'Not Active'. The streak is shown in every
    /// case.
    /// </summary>
    public void RefreshReceiveBlessingButton() {
        if ((requestFeedbackController != null && requestFeedbackController.IsRequestActive(BlessingRequestKey)) ||
            (blessingButtonText != null && blessingButtonText.text.Equals("..."))) {
            return;
        }

        AtiaBlessingStatusObj blessingstat = AxieSessionHelper.GetAccountWallet().blessingStatus;
        long lastBlessingDate = blessingstat.lastBlessingDate;
        long nextBlessingDate = blessingstat.nextBlessingDate;
        int streak = blessingstat.streak;
        if (!blessingstat.blessingAvailable) {

            if (blessingstat.currentlyActivated) {
                DateTime lastBlessingDateObj = DateUtil.UnixTimeStampToDateTime(lastBlessingDate);
                DateTime nextBlessingDateObj = DateUtil.UnixTimeStampToDateTime(nextBlessingDate);
                DateTime currentDate = DateTime.Now;

                if (currentDate > nextBlessingDateObj) {
                    blessingButtonGroup.alpha = 1f;
                    blessingButtonGroup.interactable = true;
                    blessingImage.sprite = blessingEnabledSprite;
                    blessingButtonText.text = "PRAY";
                    blessingCountText.text = streak.ToString();
                }
                else {
                    TimeSpan timeSpan = nextBlessingDateObj - currentDate;
                    blessingButtonGroup.alpha = 0.8f;
                    blessingButtonGroup.interactable = false;
                    blessingImage.sprite = blessingDisabledSprite;
                    blessingButtonText.text = DateUtil.GetDurationShort(timeSpan);
                    blessingCooldown = true;
                    blessingCountText.text = streak.ToString();
                }
            }
            else {
                blessingButtonGroup.alpha = 0.8f;
                blessingButtonGroup.interactable = false;
                blessingImage.sprite = blessingDisabledSprite;
                blessingButtonText.text = "Not Active";
                blessingCountText.text = streak.ToString();
            }
        }
        else {
            blessingButtonGroup.alpha = 1f;
            blessingButtonGroup.interactable = true;
            blessingImage.sprite = blessingEnabledSprite;
            blessingButtonText.text = "PRAY";
            blessingCountText.text = streak.ToString();
        }
    }

    /// <summary>
    /// Claims the blessing. The button becomes a busy target labelled '...', and the claim is sent
    /// only if the inline request may start.
    /// </summary>
    public void InitiateReceiveBlessing() {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(
            blessingButtonRoot != null ? blessingButtonRoot : (blessingButtonGroup != null ? blessingButtonGroup.gameObject : null),
            "...",
            blessingButtonText);

        if (!TryBeginInlineRequest(BlessingRequestKey, busyTarget)) {
            return;
        }

        SetBlessingBusy(true);
        APIHelper.ReceiveBlessing(AxieSessionHelper.GetAccountWallet().id, ReceiveBlessingAndRefreshAccount);
    }

    /// <summary>
    /// Applies the blessing result locally through the mutation helper rather than reloading the
    /// account, refreshes header, quests and items, then shows what was obtained. Failures show the
    /// server's message or a connection error.
    /// </summary>
    public void ReceiveBlessingAndRefreshAccount() {
        EndInlineRequest(BlessingRequestKey);
        if (APIHelper.instance.receiveBlessingResponse != null && APIHelper.instance.receiveBlessingResponse.resultCode.Equals("0")) {
            ReceiveBlessingResponseData blessingData = APIHelper.instance.receiveBlessingResponse.data;
            LobbyMutationHelper.ApplyBlessingClaim(blessingData);

            SetBlessingBusy(false);
            RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items);
            DisplayBlessingObtained(blessingData);
        }
        else {
            SetBlessingBusy(false);
            DisplayErrorPanel(APIHelper.instance.receiveBlessingResponse != null ? APIHelper.instance.receiveBlessingResponse.resultMessage : "Unable to connect. Please try again.", false);
        }
    }

    /// <summary>
    /// Only leaving the busy state does any work: it redraws the blessing button.
    /// </summary>
    void SetBlessingBusy(bool busy) {
        if (!busy) {
            RefreshReceiveBlessingButton();
        }
    }

    /// <summary>
    /// Passes download progress on both as a raw fraction and as the lobby bar's 0.12 to 0.72 band.
    /// </summary>
    void SetLobbyBaseDownloadProgress(float progress) {
        if (loadingController == null) {
            return;
        }

        loadingController.SetDownloadProgress(progress);
        loadingController.SetRangedProgress(
            LobbyLoadBaseDownloadStartProgress,
            LobbyLoadBaseDownloadEndProgress,
            progress,
            false);
    }

    /// <summary>
    /// Adds transition behaviour to the popups and to the dojo, explore and boss raid panels, which
    /// are then shown and hidden through LobbyUiTransitionUtility.
    /// </summary>
    void EnsureLobbyRuntimeUi() {
        LobbyUiTransitionUtility.EnsureTransition(connectingPanel);
        LobbyUiTransitionUtility.EnsureTransition(errorPanel);
        LobbyUiTransitionUtility.EnsureTransition(messagePanel);
        LobbyUiTransitionUtility.EnsureTransition(voteUsPanel);

        if (dojoSelectionController != null) {
            LobbyUiTransitionUtility.EnsureTransition(dojoSelectionController.dojoSelectionPanel);
        }
        if (dojoChallengeController != null) {
            LobbyUiTransitionUtility.EnsureTransition(dojoChallengeController.dojoChallengePanel);
        }
        if (dojoManageController != null) {
            LobbyUiTransitionUtility.EnsureTransition(dojoManageController.dojoManagePanel);
        }
        if (landExploreController != null) {
            LobbyUiTransitionUtility.EnsureTransition(landExploreController.landExplorePanel);
        }
        if (bossRaidController != null) {
            LobbyUiTransitionUtility.EnsureTransition(bossRaidController.bossRaidPanel);
        }
    }

    /// <summary>
    /// Fills the obtained panel with shards and with each item audit whose quantity is positive and
    /// whose item base is known; unknown items are skipped.
    /// </summary>
    void DisplayBlessingObtained(ReceiveBlessingResponseData responseData) {
        if (responseData == null) {
            return;
        }

        obtainedController.ResetObtainedList();

        if (responseData.shardAudit != null && responseData.shardAudit.quantity > 0) {
            obtainedController.SetShardObtained(responseData.shardAudit.quantity);
        }

        if (responseData.accountItemAuditList != null) {
            for (int i = 0; i < responseData.accountItemAuditList.Count; i++) {
                AccountItemAuditObj audit = responseData.accountItemAuditList[i];
                if (audit != null && audit.AccountItem != null && audit.quantity > 0) {
                    ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseById(audit.AccountItem.accountItemItemBaseId);
                    if (itemBase != null) {
                        obtainedController.SetItemsObtained(itemBase, audit.quantity);
                    }
                }
            }
        }

        obtainedController.DisplayObtainedPanel();
    }

    /// <summary>
    /// Each frame: starts a session check when one is due and nothing else is running, redraws the
    /// blessing countdown while it is active, and refreshes season info once a second when season
    /// data exists.
    /// </summary>
    private void Update() {
        if (shouldTrackSession && Application.isFocused && !sessionRefreshInProgress && !HasPendingInlineRequests() && !HasPendingBlockingRequests()) {
            DateTime currentDate = DateTime.Now;
            DateTime nextSessionCheckDateObj = DateUtil.UnixTimeStampToDateTime(nextSessionCheckDate);

            // The flag is set before the call so later frames do not start duplicate checks while
            // this one is waiting.
            if (currentDate >= nextSessionCheckDateObj) {
                sessionRefreshInProgress = true;
                APIHelper.ListSettings(CheckListSettingsAndContinue);
            }
        }

        if (blessingCooldown) {
            RefreshReceiveBlessingButton();
        }

        if (Time.unscaledTime >= nextSeasonInfoRefreshAt && AxieDatabaseHelper.GetSeasonList().Count > 0) {
            nextSeasonInfoRefreshAt = Time.unscaledTime + SeasonInfoRefreshIntervalSeconds;
            RefreshSeasonInfo();
        }
    }

    /// <summary>
    /// Periodic settings check. Only the minimum version is compared here, not maintenance. A
    /// version that is too old, or a failed call, returns to the main menu.
    /// </summary>
    public void CheckListSettingsAndContinue() {
        if (APIHelper.instance.listSettingsResponse != null && APIHelper.instance.listSettingsResponse.resultCode.Equals("0")) {
            int minClientVersion = APIHelper.instance.listSettingsResponse.data.listClientSettings.GetIntValue(ClientSettingConstants.MIN_VERSION);
            int currAppVersion = int.Parse(Application.version);

            if (currAppVersion >= minClientVersion) {
                RefreshSession();
            }
            else {
                sessionRefreshInProgress = false;
                BackToLogin();
            }
        }
        else {
            sessionRefreshInProgress = false;
            BackToLogin();
        }
    }

    /// <summary>
    /// The session check needs both the session id and the access token; if either is missing, the
    /// refresh ends and the player leaves the lobby.
    /// </summary>
    public void RefreshSession() {
        if (!string.IsNullOrEmpty(AxieSessionHelper.GetSessionId()) && !string.IsNullOrEmpty(AxieSessionHelper.GetAccessToken())) {
            APIHelper.SessionCheck(CheckSessionCheckResult);
        }
        else {
            sessionRefreshInProgress = false;
            BackToLogin();
        }
    }

    /// <summary>
    /// An active session schedules the next check sessionCheckMinutes from now; any other result
    /// returns to the main menu.
    /// </summary>
    public void CheckSessionCheckResult() {
        SessionCheckResponseObj response = APIHelper.instance.sessionCheckResponse;
        if (response != null && response.IsActive()) {
            long currentDate = DateUtil.GetCurrentUnixTimestamp();
            nextSessionCheckDate = DateUtil.AddMinutesToUnixTimestamp(currentDate, sessionCheckMinutes);

            DateTime newSessionCheckDate = DateUtil.UnixTimeStampToDateTime(nextSessionCheckDate);
            nextSessionCheckDateString = newSessionCheckDate.ToString(customFormat);
            sessionRefreshInProgress = false;
        }
        else {
            sessionRefreshInProgress = false;
            BackToLogin();
        }
    }

    public void DisplayVoteUsPanel() {
        LobbyUiTransitionUtility.Show(voteUsPanel);
    }

    public void CloseVoteUsPanel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Hide(voteUsPanel);
    }

    /// <summary>
    /// Both choices store vote_us_clicked as 1, which stops CheckDisplayVoteUs from showing the
    /// prompt again.
    /// </summary>
    public void VoteLater() {
        PlayerPrefs.SetInt("vote_us_clicked", 1);
        CloseVoteUsPanel();
    }

    public void VoteNow() {
        PlayerPrefs.SetInt("vote_us_clicked", 1);
        CloseVoteUsPanel();
        axieTransitionController.OpenUrl("https://hub.skymavis.com/games/axie-quest");
    }

    /// <summary>
    /// A gem purchase goes through the same session check and web handoff as the freebie store, but
    /// opens the URL through the transition controller and does not watch for the player's return.
    /// </summary>
    public void BuyGem() {
        OpenStoreForBuyGem();
    }

    /// <summary>
    /// Local checks first: a missing session id or token shows a login error, and a missing store
    /// URL shows the not-ready error. Then the server confirms the session.
    /// </summary>
    void OpenStoreForBuyGem() {
        string sid = AxieSessionHelper.GetSessionId();
        string token = AxieSessionHelper.GetAccessToken();
        Debug.Log("[web-handoff:game] BuyGem start sid=" + DescribeDebugValue(sid) + " accountTokenId=" + DescribeDebugValue(token) + " authUrl=" + DescribeDebugValue(AxieSessionHelper.GetAuthUrl()));
        if (string.IsNullOrEmpty(sid)) {
            DisplayErrorPanel("Store login is not ready. Please log in again and try once more.", false);
            return;
        }

        if (string.IsNullOrEmpty(token)) {
            DisplayErrorPanel("Store login is not ready. Please log in again and try once more.", false);
            return;
        }

        if (string.IsNullOrEmpty(BuildStoreUrl())) {
            DisplayStoreUrlNotReadyError();
            return;
        }

        APIHelper.SessionCheck(CheckBuyGemStoreSession);
    }

    /// <summary>
    /// An inactive session or a missing token returns to the main menu; otherwise a handoff code is
    /// requested.
    /// </summary>
    public void CheckBuyGemStoreSession() {
        SessionCheckResponseObj response = APIHelper.instance.sessionCheckResponse;
        Debug.Log("[web-handoff:game] BuyGem SessionCheck completed hasResponse=" + (response != null) + " resultCode=" + (response != null ? response.resultCode : "") + " resultMessage=" + (response != null ? response.resultMessage : "") + " authState=" + (response != null ? response.authState : "") + " isActive=" + (response != null && response.IsActive()));
        if (response == null || !response.IsActive()) {
            BackToLogin();
            return;
        }

        string token = AxieSessionHelper.GetAccessToken();
        if (string.IsNullOrEmpty(token)) {
            BackToLogin();
            return;
        }

        Debug.Log("[web-handoff:game] Creating BuyGem web handoff accountTokenId=" + DescribeDebugValue(token) + " sid=" + DescribeDebugValue(AxieSessionHelper.GetSessionId()));
        APIHelper.CreateWebHandoff(token, OpenBuyGemStoreWithHandoff);
    }

    /// <summary>
    /// Builds the handoff URL from the code and opens it. An empty code shows the server's message
    /// when there is one.
    /// </summary>
    void OpenBuyGemStoreWithHandoff(string code) {
        Debug.Log("[web-handoff:game] BuyGem CreateWebHandoff callback code=" + DescribeDebugValue(code) + " resultCode=" + (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null ? APIHelper.instance.webHandoffResponse.resultCode : "") + " resultMessage=" + (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null ? APIHelper.instance.webHandoffResponse.resultMessage : "") + " expiresAt=" + (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null ? APIHelper.instance.webHandoffResponse.expiresAt.ToString() : ""));
        if (string.IsNullOrEmpty(code)) {
            string message = "Unable to prepare Store login. Please try again.";
            if (APIHelper.instance != null && APIHelper.instance.webHandoffResponse != null && !string.IsNullOrEmpty(APIHelper.instance.webHandoffResponse.resultMessage)) {
                message = APIHelper.instance.webHandoffResponse.resultMessage;
            }
            DisplayErrorPanel(message, false);
            return;
        }

        string sid = AxieSessionHelper.GetSessionId();
        string handoffUrl = BuildStoreHandoffUrl(sid, code);
        if (string.IsNullOrEmpty(handoffUrl)) {
            DisplayStoreUrlNotReadyError();
            return;
        }

        Debug.Log("[web-handoff:game] Opening BuyGem Store handoff URL url=" + RedactWebHandoffUrl(handoffUrl) + " sid=" + DescribeDebugValue(sid) + " code=" + DescribeDebugValue(code));
        axieTransitionController.OpenUrl(handoffUrl);
    }

    /// <summary>
    /// Shows the vote prompt when the login streak is above 2, stage 7 is cleared and
    /// dailyWildHuntCount is at least 5, unless vote_us_clicked is 1. Example: streak 3, stage 7
    /// and 5 hunts shows it; streak 2 does not.
    /// </summary>
    public void CheckDisplayVoteUs() {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        if (accountStat.dailyLoginStreak > 2 && accountStat.latestStageCleared >= 7 && accountStat.dailyWildHuntCount >= 5) {
            if (PlayerPrefs.HasKey("vote_us_clicked")) {
                if (PlayerPrefs.GetInt("vote_us_clicked") != 1) {
                    DisplayVoteUsPanel();
                }
            }
            else {
                DisplayVoteUsPanel();
            }
        }
    }

    /// <summary>
    /// Token check callback. Result 0 starts a silent account reload. Any other result, or no
    /// response, clears the refresh flag and returns to the main menu.
    /// </summary>
    public void CheckVerifyTokenResult() {
        GetAccountTokenResponse response = APIHelper.instance.getAccountTokenResponse;
        if (response != null) {
            if (response.resultCode.Equals("0")) {
                RefreshAccountAndSyncLobbySilently();
            }
            else if (response.resultCode.Equals("2")) {
                sessionRefreshInProgress = false;
                BackToLogin();
            }
            else {
                sessionRefreshInProgress = false;
                BackToLogin();
            }
        }
        else {
            sessionRefreshInProgress = false;
            BackToLogin();
        }
    }
}
