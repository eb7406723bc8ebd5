/*
 * Sets up and runs one battle scene on a Unity component. On Start it reads the battle type from
 * the session and fills both PlayerStates on battleState from session and API data: teams, primal
 * cores, mana cores, metas, configs and skills. Each build step advances a loading counter, and
 * when the counter is full LoadingFinish starts the battle and queues the opening events. Update
 * then runs one of four jobs each frame: a timed competition ending, an auto-retry countdown, or
 * the event queue with its expiry timer. Endings are sent to a mode-specific server call, and its
 * callback reads the matching APIHelper or BossRaidApiProvider response field. Retry and
 * next-stage requests first pass a list-settings check and then run a one-shot postCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json.Linq;
using System.Linq;
using DG.Tweening;
using System.Text;
using DarkTonic.MasterAudio;
using UnityEngine.Events;

public class AxieBattleController : MonoBehaviour {
    /// <summary>
    /// How many times a failed boss raid end request is resubmitted after the first send. With 2,
    /// the request goes out at most three times before RetryPendingBossRaidEnd gives up and the
    /// callback sends the player to MainMenu.
    /// </summary>
    private const int BossRaidEndRetryLimit = 2;
    /// <summary>
    /// Battle events, processed from the head by Update through ProcessEvent. An event leaves the
    /// queue only once its status is Completed. EnqueueImmediateEvent puts an event ahead of
    /// everything already waiting.
    /// </summary>
    private LinkedList<BattleEvent> eventQueue = new LinkedList<BattleEvent>();
    public float delayBeforeShow = 3f;
    /// <summary>
    /// Seconds the competition end panel stays up before Update loads the CompetitionSimulation
    /// scene.
    /// </summary>
    public float delayEndGame = 10f;
    /// <summary>
    /// The auto-retry countdown in Update ends when autoRetryTimer, accumulated in unscaled
    /// seconds, goes past this value. The slider UI is also given this value as its full length.
    /// </summary>
    public float defaultRetryDuration = 5000000f;
    /// <summary>
    /// Guards the retry, next-stage and end-game requests from being sent twice. It is set before a
    /// request goes out and cleared in that request's success callback, or when the list-settings
    /// check fails.
    /// </summary>
    public bool stopAPI = false;

    public AxieTransitionController axieTransitionController;
    public ConfirmationController confirmationController;
    public BattleState battleState;
    public List<Axie> currAxieList;
    public AxieBattleUIController uiController;
    /// <summary>
    /// Once true, Update stops refreshing the countdown and checking for expiry, and the guarded
    /// end paths treat the battle as finished.
    /// </summary>
    public bool isEnded = false;
    /// <summary>
    /// Set only by LoadingFinish, so the battle start sequence runs at most once per scene.
    /// </summary>
    public bool loadingFinished = false;

    /// <summary>
    /// Index of the axie the dojo master selection starts on. ConfirmMasterAxie sends a
    /// SetDojoMaster request only when selectedMasterAxieIndex differs from this value.
    /// </summary>
    public int defaultedMasterAxieIndex = 0;
    public int selectedMasterAxieIndex = 0;

    public BattleStateHeader battleStateHeader;
    public PlayerState loserPlayer;
    public AxieBattleTimer battleTimer;

    /// <summary>
    /// Competition ending, first phase: Update waits for battleTimer to stop, then shows the end
    /// panel and moves to waitingEndGame.
    /// </summary>
    public bool waitingBeforeShow = false;
    /// <summary>
    /// Competition ending, second phase: when battleTimer stops again, Update loads the
    /// CompetitionSimulation scene.
    /// </summary>
    public bool waitingEndGame = false;

    /// <summary>
    /// Deadline for the current battle. RefreshTimer turns it into remainingMinutes and
    /// remainingSeconds each frame.
    /// </summary>
    public DateTime battleLimitDateTime;
    public int remainingMinutes, remainingSeconds;

    /// <summary>
    /// While true, and no competition ending is pending, Update runs the auto-retry countdown
    /// instead of processing battle events.
    /// </summary>
    public bool isWaitAutoRetry = false;
    public float autoRetryTimer = 0;

    public bool isVictory;

    /// <summary>
    /// Action run once by CheckListSettingsAndCallback after the version and maintenance checks
    /// pass. It is cleared after it runs and when the settings request fails.
    /// </summary>
    public UnityAction postCallback = null;
    /// <summary>
    /// The boss raid end request being sent, together with its callback. The same request object is
    /// resubmitted on each retry so the payload does not change between attempts.
    /// </summary>
    private BossRaidEndAttackRequest pendingBossRaidEndRequest;
    private UnityAction pendingBossRaidEndCallback;
    private int bossRaidEndRetryCount = 0;
    /// <summary>
    /// True from the moment a boss raid end call is handed to BossRaidApiProvider until its
    /// completion delegate runs. While true, another submit does nothing.
    /// </summary>
    private bool bossRaidEndInFlight = false;
    /// <summary>
    /// Set when the first boss raid end request is built. Later end paths see it and return without
    /// building a second request.
    /// </summary>
    private bool bossRaidEndStarted = false;
    /// <summary>
    /// Set only when a boss raid end response succeeds. After that, leaving or expiring goes
    /// straight to the next screen without another server call.
    /// </summary>
    private bool bossRaidEndCompleted = false;

    /// <summary>
    /// Loading progress. BeginLoading sets both values and each LoadingUpdate adds one. When
    /// battleLoadCount reaches battleLoadMaxCount, LoadingFinish runs.
    /// </summary>
    private int battleLoadCount = 0;
    private int battleLoadMaxCount = 1;
    /// <summary>
    /// Set by FailBattleLoading. Pending wallet callbacks and LoadingUpdate check it and stop, so a
    /// failed load does not also start the battle.
    /// </summary>
    private bool loadingFailed = false;

    public List<ModeBaseObj> gameModes = null;
    /// <summary>
    /// Set when a battle event throws. From then on ProcessEvent, EnqueueEvent and
    /// EnqueueImmediateEvent do nothing for the rest of the scene.
    /// </summary>
    private bool eventProcessingFailed = false;

    void Awake () {
        // Keeps the device screen from dimming or locking during the battle. The setting is
        // written only when it differs.
        if (Screen.sleepTimeout != SleepTimeout.NeverSleep) {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    /// <summary>
    /// Any exception during scene setup goes to FailBattleLoading, which logs it and loads the
    /// Lobby scene instead of leaving a half-built battle.
    /// </summary>
    private void Start() {
        try {
            InitializeBattleScene();
        } catch (Exception exception) {
            FailBattleLoading("Unexpected error while initializing the battle scene.", exception);
        }
    }

    /// <summary>
    /// Chooses a setup path from the session battle type. The loading total set here must equal the
    /// number of LoadingUpdate calls on that path. Arena and both spar modes need one, from their
    /// build method. Dojo, boss raid and wild hunt need two: one after the wallet refresh and one
    /// from the battle build. If the required API response is missing or not successful, the player
    /// goes to MainMenu. An unknown type goes to Lobby.
    /// </summary>
    private void InitializeBattleScene() {
        // Time.timeScale is global and carries across scene loads, so it is reset here to make
        // sure battle animations and timers run at normal speed.
        Time.timeScale = 1f;

        BattleType battleType = AxieSessionHelper.GetBattleType();

        uiController.InitializeBattleType(battleType);

		uiController.SetNoSafeArea();
        loadingFinished = false;
        loadingFailed = false;

        // Frees assets left unused by the previous scene, after the first battle frame has
        // rendered.
        StartCoroutine(UnloadUnusedAssetsAfterFirstFrame());

        if(battleType == BattleType.Arena) {
            battleState.type = "Arena";
            // Arena needs a logged-in session and an initiate-arena response with result code "0"
            // already stored by the lobby. Otherwise the player goes back to MainMenu.
            if (AxieSessionHelper.LoggedIn() && APIHelper.instance.initiateArenaResponse != null && APIHelper.instance.initiateArenaResponse.resultCode.Equals("0")) {
                BeginLoading(1, 0);
                InitiateArenaBattle();
            } else {
                BackToLogin();
            }
        } else if(battleType == BattleType.ChallengeDojo) {
            battleState.type = "Dojo";
            if (AxieSessionHelper.LoggedIn() && APIHelper.instance.challengeDojoResponse != null && APIHelper.instance.challengeDojoResponse.resultCode.Equals("0")) {
                BeginLoading(2, 0);
                InitiateGetAccountWalletDojo();
            } else {
                BackToLogin();
            }
        } else if(battleType == BattleType.SparDojo) {
            BeginLoading(1, 0);
            battleState.type = "SparDojo";
            InitiateSparDojo();
        } else if(battleType == BattleType.SparArena) {
            BeginLoading(1, 0);
            battleState.type = "SparArena";
            InitiateSparArena();
        } else if(battleType == BattleType.BossRaid) {
            battleState.type = "BossRaid";
            if (AxieSessionHelper.LoggedIn() && APIHelper.instance.initiateBossRaidAttackResponse != null && APIHelper.instance.initiateBossRaidAttackResponse.IsSuccess()) {
                BeginLoading(2, 0);
                // The monster list from the local database is registered with APIHelper before the
                // wallet refresh, so InitiatePVEBattle can build enemies from it.
                APIHelper.SetMonsterResponse(AxieDatabaseHelper.GetMonsterBriefListResponse());
                InitiateGetAccountWalletPVE();
            } else {
                BackToLogin();
            }
        } else if(battleType == BattleType.WildHunt) {
            battleState.type = "WildHunt";
            if (AxieSessionHelper.LoggedIn() && APIHelper.instance.initiateBattleResponse != null && APIHelper.instance.initiateBattleResponse.resultCode.Equals("0")) {
                // Stored auto-retry values below 1 are reset to 0, which turns the auto-retry
                // countdown off for this wild hunt session.
                if(AxieSessionHelper.GetAutoRetry() < 1) {
                    AxieSessionHelper.SetAutoRetry(0);
                }
                BeginLoading(2, 0);
                APIHelper.SetMonsterResponse(AxieDatabaseHelper.GetMonsterBriefListResponse());
                InitiateGetAccountWalletPVE();
            } else {
                BackToLogin();
            }
        } else {
            // Any other battle type, including a missing one, ends in the Lobby scene through
            // FailBattleLoading.
            FailBattleLoading("Unsupported or missing battle type: " + battleType + ".", null);
        }
    }

    private IEnumerator UnloadUnusedAssetsAfterFirstFrame() {
        // Waits one frame before starting the unload, then polls until the operation reports done.
        // A null operation ends the loop at once.
        yield return null;

        AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
        while (unloadOperation != null && !unloadOperation.isDone) {
            yield return null;
        }
    }

    /// <summary>
    /// maxCount is raised to at least 1 and initialCount is clamped into [0, max]. For example,
    /// BeginLoading(2, 0) needs two LoadingUpdate calls, and BeginLoading(0, 5) becomes max 1,
    /// count 1. The UI is synced right away so the bar shows the starting value.
    /// </summary>
    private void BeginLoading(int maxCount, int initialCount = 0) {
        battleLoadMaxCount = Mathf.Max(1, maxCount);
        battleLoadCount = Mathf.Clamp(initialCount, 0, battleLoadMaxCount);
        uiController.SyncLoadingUI(battleLoadCount, battleLoadMaxCount);
    }

    private void FailBattleLoading(string message, Exception exception) {
        // Only the first failure acts. Later calls return early, so one failed load logs once and
        // triggers one scene load.
        if (loadingFailed) {
            return;
        }

        loadingFailed = true;

        if (exception != null) {
            Debug.LogError(message + "\n" + exception);
        } else {
            Debug.LogError(message);
        }

        // Loads Lobby directly through SceneManager in Single mode rather than through
        // axieTransitionController, so no transition is needed for the failure path.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Lobby", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }

    public void RefreshGameModes() {
        uiController.RefreshGameModes(gameModes);
    }

	public void BackToLogin () {
        // Every failed precondition and every unsuccessful API response in this controller ends
        // here, in the MainMenu scene.
        axieTransitionController.LoadScene("MainMenu");
    }

    /// <summary>
    /// With at least one energy, the retry starts at once and any running auto-retry countdown
    /// stops. With no energy, the player must confirm playing without rewards, and RetryBattle runs
    /// as the confirmation callback.
    /// </summary>
    public void AttemptRetryBattle() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if(AxieSessionHelper.GetAvailableEnergy() > 0) {
            isWaitAutoRetry = false;
            RetryBattle();
        } else {
            confirmationController.GetConfirmation("Proceed with no Rewards?", RetryBattle);
        }
    }

    /// <summary>
    /// stopAPI blocks a second retry while one is in progress. It is cleared by CheckAndLoadBattle
    /// on success, or by CheckListSettingsAndCallback when the settings request fails.
    /// </summary>
    public void RetryBattle() {
        if(!stopAPI) {
            stopAPI = true;

            InitiateBattle();
        }
    }

    /// <summary>
    /// Same energy check as AttemptRetryBattle, but confirming moves the player to the next wild
    /// hunt stage instead of the same one.
    /// </summary>
    public void AttemptNextBattle() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if(AxieSessionHelper.GetAvailableEnergy() > 0) {
            isWaitAutoRetry = false;
            NextBattle();
        } else {
            confirmationController.GetConfirmation("Proceed with no Rewards?", NextBattle);
        }
    }

    public void NextBattle() {
        if(!stopAPI) {
            stopAPI = true;

            InitiateBattleNextStage();
        }
    }

    public void LoadLobby() {
        // Queues the boss raid id for the lobby to reopen, or null outside boss raids, before
        // starting the Lobby transition.
        AxieSessionHelper.QueueBossRaidLobbyReturn(AxieSessionHelper.IsBossRaid() ? ResolveBossRaidId() : null);
        axieTransitionController.LoadScene("Lobby");
    }

    public void BackToLobby() {
        isWaitAutoRetry = false;
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LoadLobby();
    }

    public void InitiateBattleNextStage() {
        // Settings are always fetched first. InitiateBattleNextStageCall runs only if
        // CheckListSettingsAndCallback finds the client version allowed and maintenance off.
        postCallback = InitiateBattleNextStageCall;
        InitiateListSettingsAndCallback();
    }

    /// <summary>
    /// Advances the session stage by one and starts a battle for it. For example, stage 4 with a
    /// database maximum of 10 becomes stage 5. At or above the maximum stage, no request is sent
    /// and the Lobby scene loads. One auto-retry is consumed before the request, and the request
    /// always asks for a retry count of 1.
    /// </summary>
    public void InitiateBattleNextStageCall () {
		AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        
        AxieStage axieStage = AxieSessionHelper.GetAxieStage();
        int maxStageLevel = AxieDatabaseHelper.GetMaxStageLevel();        

        if(axieStage.stageNo < maxStageLevel) {
            AxieStage nextAxieStage = AxieDatabaseHelper.GetAxieStage(axieStage.stageNo + 1);
            AxieSessionHelper.SetAxieStage(nextAxieStage);

            ConsumeAutoRetry();

            InitiateBattleRequest request = new InitiateBattleRequest();
            InitiateBattleRequestData data = new InitiateBattleRequestData(
                accountWallet.id,
                nextAxieStage.id,
                1
            );
            request.data = data;

            uiController.DisplayConnectingPanel();   
            // CheckAndLoadBattle reads the stored initiate-battle response when the request
            // completes, and reloads the Battle scene on success.
            APIHelper.InitiateBattle(request, CheckAndLoadBattle);
        } else {
			axieTransitionController.LoadScene("Lobby");
		}        
    }

    public void InitiateBattle () {
        postCallback = InitiateBattleCall;
        InitiateListSettingsAndCallback();
    }

    /// <summary>
    /// Starts a new battle on the current stage. The requested count is the stored auto-retry value
    /// clamped to at least 1 and at most the available energy. For example, a stored 0 with 5
    /// energy sends 1, and a stored 8 with 3 energy sends 3.
    /// </summary>
    public void InitiateBattleCall () {
		AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet(); 

        AxieStage axieStage = AxieSessionHelper.GetAxieStage();

        int autoRetryCount = AxieSessionHelper.GetAutoRetry();
        int availableEnergy = AxieSessionHelper.GetAvailableEnergy();

        autoRetryCount = Mathf.Clamp(autoRetryCount, 1, availableEnergy);

        InitiateBattleRequest request = new InitiateBattleRequest();
        InitiateBattleRequestData data = new InitiateBattleRequestData(
            accountWallet.id,
            axieStage.id,
            autoRetryCount
        );
        request.data = data;

        uiController.DisplayConnectingPanel();        
        APIHelper.InitiateBattle(request, CheckAndLoadBattle);        
    }

    /// <summary>
    /// On result code "0" the session is switched to wild hunt and given the new battle session,
    /// stopAPI is cleared, and the Battle scene reloads, which runs Start again on a fresh
    /// controller. Any other outcome goes to MainMenu.
    /// </summary>
    public void CheckAndLoadBattle () {
        if(APIHelper.instance.initiateBattleResponse != null && APIHelper.instance.initiateBattleResponse.resultCode.Equals("0")) {
            AxieSessionHelper.SetWildHunt();
            AxieSessionHelper.SetBattleSession(APIHelper.instance.initiateBattleResponse.data.battleSession);
            stopAPI = false;
            LoadBattle();
        } else {
            Debug.LogError("BackToLogin");
            BackToLogin();
        }
    }

    public void LoadBattle () {
        axieTransitionController.LoadScene("Battle");
    }

    /// <summary>
    /// Refreshes the wallet before building the dojo battle. Missing APIHelper, wallet or wallet id
    /// fails the load at once. Otherwise the refresh completes in
    /// CheckGetAccountWalletAndInitiateDojoBattle.
    /// </summary>
    public void InitiateGetAccountWalletDojo() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (APIHelper.instance == null || accountWallet == null || string.IsNullOrEmpty(accountWallet.id)) {
            FailBattleLoading("Unable to refresh the Dojo wallet because the current account is missing.", null);
            return;
        }

        APIHelper.GetAccountWallet(accountWallet.id, true, CheckGetAccountWalletAndInitiateDojoBattle);
    }

    /// <summary>
    /// First step of the two-step dojo load. A good wallet response is stored and counted with
    /// LoadingUpdate, and InitiateDojoBattleSolo then adds the second step, which fills the counter
    /// and starts the battle. The early return covers a load that already failed before the
    /// callback arrived.
    /// </summary>
    public void CheckGetAccountWalletAndInitiateDojoBattle() {
        if (loadingFailed) {
            return;
        }

        GetAccountWalletResponseWrapper responseWrapper = APIHelper.instance != null ? APIHelper.instance.getAccountWalletResponseWrapper : null;
        AccountWalletObj accountWallet = responseWrapper != null && responseWrapper.response != null && responseWrapper.response.data != null ? responseWrapper.response.data.getAccountWallet : null;

        // The response must exist, carry result code "0" and include wallet data. Otherwise the
        // load fails with the server's result message, or "No response" when there is no wrapper.
        if (responseWrapper == null || responseWrapper.resultCode != "0" || accountWallet == null) {
            string resultMessage = responseWrapper != null ? responseWrapper.resultMessage : "No response";
            FailBattleLoading("Unable to refresh the Dojo wallet: " + resultMessage + ".", null);
            return;
        }

        try {
            AxieSessionHelper.SetAccountWallet(accountWallet);
            LoadingUpdate();

            // LoadingUpdate can itself fail the load through its catch block. Checking again here
            // keeps the battle build from running after the scene has already been sent to Lobby.
            if (loadingFailed) {
                return;
            }

            InitiateDojoBattleSolo();
        } catch (Exception exception) {
            FailBattleLoading("Unable to build the Dojo battle from the refreshed wallet.", exception);
        }
    }

    /// <summary>
    /// Builds a practice battle between the player's default team and their own arena defense team.
    /// Both sides use the account nickname. The first three entries go to player1, the next three
    /// to player2, and any entries past six are dropped. Each entry is passed through Clone() and
    /// SetMinLevels(20, 3) before it is assigned. currAxieList, which is handed to APIHelper, keeps
    /// the entries as they were read from the session.
    /// </summary>
    public void InitiateSparArena() {
        APIHelper.GetAxieList();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();

        currAxieList = new List<Axie>();
        currAxieList.AddRange(AxieSessionHelper.GetDefaultTeamAxies());
        currAxieList.AddRange(AxieSessionHelper.GetArenaDefTeamAxies());

        battleState.player1.playerName = accountWallet.nickname;
        battleState.player2.playerName = accountWallet.nickname;

        List<Axie> offAxieList = new List<Axie>();
        List<Axie> defAxieList = new List<Axie>();

        int count = 0;

        foreach(Axie axie in currAxieList) {
            Axie childAxie = axie.Clone();
            childAxie.SetMinLevels(20, 3);

            if(count < 3) {
                offAxieList.Add(childAxie);
            } else if(count >= 3 && count < 6) {
                defAxieList.Add(childAxie);
            }      
            count += 1;
        }

        // => Set Player 1 axies
        battleState.player1.AddAxies(offAxieList);
        // Player1's cores, metas, configs and skills come from the default team lists, in the same
        // slot order as the axies.
        battleState.player1.SetPrimalCores(AxieSessionHelper.GetDefaultTeamPrimalCores());
        battleState.player1.SetManaCores(AxieSessionHelper.GetDefaultTeamManaCores());
        battleState.player1.SetMetas(AxieSessionHelper.GetDefaultTeamMetas());
        battleState.player1.SetConfigs(AxieSessionHelper.GetDefaultTeam().configs);
        battleState.player1.SetSkills(AxieSessionHelper.GetDefaultTeam().skills);

        // => Set Player 2 axies
        battleState.player2.AddAxies(defAxieList);
        battleState.player2.SetPrimalCores(AxieSessionHelper.GetArenaDefTeamPrimalCores());
        battleState.player2.SetManaCores(AxieSessionHelper.GetArenaDefTeamManaCores());
        battleState.player2.SetMetas(AxieSessionHelper.GetArenaDefTeamMetas());
        battleState.player2.SetConfigs(AxieSessionHelper.GetArenaDefTeam().configs);
        battleState.player2.SetSkills(AxieSessionHelper.GetArenaDefTeam().skills);

        // This is the only loading step on the spar arena path, and it matches BeginLoading(1, 0)
        // in InitializeBattleScene.
        APIHelper.SetAxieList(currAxieList);
        
        uiController.HideGameModePanel();

        LoadingUpdate();
    }

    /// <summary>
    /// Builds a one-against-one practice battle: the chosen solo axie from the default team against
    /// the gym trainer, with both limited by the gym's level caps. If the stored solo id is not in
    /// the team, the first team axie is used and its id is saved. If the team is empty, the player
    /// returns to the lobby. soloAxieIndex selects the matching entry from each of the default
    /// team's per-slot lists.
    /// </summary>
    public void InitiateSparDojo() {
        APIHelper.GetAxieList();

        GymObj dojo = AxieSessionHelper.GetTrainingGym();
        TeamSetupObj offTeamSetupObj = AxieSessionHelper.GetDefaultTeam();
        List<Axie> defaultTeamAxies = AxieSessionHelper.GetDefaultTeamAxies();
        string soloAxieId = AxieSessionHelper.GetSoloAxieId();
        Axie soloAxie = null;
        int soloAxieIndex = 0;
        for (int i = 0; i < defaultTeamAxies.Count; i++) {
            if (defaultTeamAxies[i].id.Equals(soloAxieId)) {
                soloAxie = defaultTeamAxies[i];
                soloAxieIndex = i;
                break;
            }
        }

        if (soloAxie == null && defaultTeamAxies.Count > 0) {
            soloAxie = defaultTeamAxies[0];
            soloAxieIndex = 0;
            AxieSessionHelper.SetSoloAxieId(soloAxie.id);
        }

        if (soloAxie == null) {
            BackToLobby();
            return;
        }

        GymBaseObj gymBase = dojo.gymBaseObj;

        // The trainer object held by the gym is flagged as boss and given the boss modifier
        // directly. The solo axie, by contrast, is changed on the result of Clone().
        Axie dojoMaster = dojo.trainer;
        dojoMaster.isBoss = true;
        dojoMaster.bossModifier = AxieFormulaHelper.GetBossModifier();
        // A gym cap of 0 or less means no gym-specific cap, and the database maximum is used
        // instead. For example, maxBaseLevel 0 falls back to AxieDatabaseHelper.GetMaxLevel().
        int maxBaseLevel = gymBase.maxBaseLevel > 0 ? gymBase.maxBaseLevel : AxieDatabaseHelper.GetMaxLevel();
        int maxPartLevel = gymBase.maxPartLevel > 0 ? gymBase.maxPartLevel : AxieDatabaseHelper.GetMaxPartLevel();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();

        currAxieList = new List<Axie>();
        Axie dojoSoloAxie = soloAxie.Clone();
        dojoSoloAxie.isBoss = true;
        dojoSoloAxie.bossModifier = AxieFormulaHelper.GetBossModifier();
        ApplySparDojoAxieRestrictions(dojoSoloAxie, gymBase, maxBaseLevel, maxPartLevel);
        currAxieList.Add(dojoSoloAxie);
        currAxieList.Add(dojoMaster);

        battleState.player1.playerName = accountWallet.nickname;
        battleState.player2.playerName = dojo.name;

        List<Axie> offAxieList = new List<Axie>();
        List<Axie> defAxieList = new List<Axie>();

        int count = 0;

        foreach(Axie axie in currAxieList) {
            Axie childAxie = axie.Clone();
            childAxie.SetMaxLevels(maxBaseLevel, maxPartLevel);

            // Entry 0 (the solo axie) goes to player1 and entry 1 (the trainer) goes to player2.
            // Each is passed through Clone() and SetMaxLevels again before it is assigned.
            if(count < 1) {
                offAxieList.Add(childAxie);
            } else if(count >= 1 && count < 2) {
                defAxieList.Add(childAxie);
            }
            count += 1;
        }

        // => Set Player 1 axies
        battleState.player1.AddAxies(offAxieList);
        List<PrimalCoreObj> defaultPrimalCores = AxieSessionHelper.GetDefaultTeamPrimalCores();
        List<PrimalCoreObj> soloPrimalCores = new List<PrimalCoreObj>();
        // The solo slot's primal core is taken from the default team list when that list is long
        // enough, otherwise null. GetRestrictedSparDojoPrimalCore then lowers its grade and may
        // drop its enchant.
        PrimalCoreObj soloPrimalCore = defaultPrimalCores != null && soloAxieIndex < defaultPrimalCores.Count ? defaultPrimalCores[soloAxieIndex] : null;
        soloPrimalCores.Add(GetRestrictedSparDojoPrimalCore(soloPrimalCore, gymBase));
        battleState.player1.SetPrimalCores(soloPrimalCores);
        List<ManaCoreObj> defaultManaCores = AxieSessionHelper.GetDefaultTeamManaCores();
        List<ManaCoreObj> soloManaCores = new List<ManaCoreObj>();
        soloManaCores.Add(defaultManaCores != null && soloAxieIndex < defaultManaCores.Count ? defaultManaCores[soloAxieIndex] : null);
        battleState.player1.SetManaCores(soloManaCores);
        List<MetaObj> defaultMetas = AxieSessionHelper.GetDefaultTeamMetas();
        List<MetaObj> soloMetas = new List<MetaObj>();
        soloMetas.Add(defaultMetas != null && soloAxieIndex < defaultMetas.Count ? defaultMetas[soloAxieIndex] : null);
        battleState.player1.SetMetas(soloMetas);
        if (offTeamSetupObj != null) {
            // Configs and skills are comma-separated strings with one field per team slot. Only
            // the solo axie's field is kept.
            battleState.player1.SetConfigs(ExtractForIndex(offTeamSetupObj.configs, soloAxieIndex, ','));
            battleState.player1.SetSkills(ExtractForIndex(offTeamSetupObj.skills, soloAxieIndex, ','));
        } else {
            // Without a default team setup, the literal text "null" is used for configs and a
            // fixed default skill string is used for skills, as is done for the trainer below.
            battleState.player1.SetConfigs("null");
            battleState.player1.SetSkills("00:00:00:00:00:00");
        }

        // => Set Player 2 axies
        battleState.player2.AddAxies(defAxieList);
        // The trainer gets a primal core only when the effect id is present and not the literal
        // "null". An enchant is attached when its key is also set. If the id is absent, player2's
        // primal cores are not set at all.
        if(dojo.gymTrainerPrimalEffectId != null && dojo.gymTrainerPrimalEffectId != "" && dojo.gymTrainerPrimalEffectId != "null") {
            PrimalCoreObj primalCore = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(dojo.gymTrainerPrimalEffectId);
            if (primalCore != null && StringUtil.IsNotBlank(dojo.trainerPrimalEnchantKey) && !dojo.trainerPrimalEnchantKey.Equals("null")) {
                primalCore.primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(dojo.trainerPrimalEnchantKey);
            }
            List<PrimalCoreObj> dojoPrimalCore = new List<PrimalCoreObj>();
            dojoPrimalCore.Add(primalCore);
            battleState.player2.SetPrimalCores(dojoPrimalCore);
        }
        // The trainer's own mana core effect id is used when set, otherwise the gym default. A
        // blank result still gives a one-element list holding null.
        battleState.player2.SetManaCores(BuildSingleManaCoreListFromEffectId(GetDojoManaCoreEffectBaseId(dojo)));
        if(dojo.trainerMetaId != null && dojo.trainerMetaId != "" && dojo.trainerMetaId != "null") {
            // In spar the trainer meta is looked up from the account items by trainerMetaId. The
            // challenge dojo paths use trainerMetaAccountItem instead.
            MetaObj meta = new MetaObj(AxieSessionHelper.GetAccountItemById(dojo.trainerMetaId));
            List<MetaObj> dojoMeta = new List<MetaObj>();
            dojoMeta.Add(meta);
            battleState.player2.SetMetas(dojoMeta);
        }
        if(dojo.trainerConfig != null && dojo.trainerConfig != "" && dojo.trainerConfig != "null") {
            battleState.player2.SetConfigs(dojo.trainerConfig);
        } else {
            battleState.player2.SetConfigs("null");
        }
        if(dojo.trainerSkill != null && dojo.trainerSkill != "" && dojo.trainerSkill != "null") {
            battleState.player2.SetSkills(dojo.trainerSkill);
        } else {
            battleState.player2.SetSkills("00:00:00:00:00:00");
        }

        APIHelper.SetAxieList(currAxieList);
        
        uiController.HideGameModePanel();
        
        LoadingUpdate();
    }

    /// <summary>
    /// Keeps an axie within the gym's rules: levels are capped, spiritGrade is lowered to the gym
    /// maximum, and the primal enchant key becomes the literal "null" when the gym forbids
    /// enchants. For example, spiritGrade 5 with gym maximum 3 becomes 3. A null axie or gym leaves
    /// the axie unchanged.
    /// </summary>
    private void ApplySparDojoAxieRestrictions(Axie axie, GymBaseObj gymBase, int maxBaseLevel, int maxPartLevel) {
        if (axie == null || gymBase == null) {
            return;
        }

        axie.SetMaxLevels(maxBaseLevel, maxPartLevel);
        axie.spiritGrade = Mathf.Min(axie.spiritGrade, gymBase.maxSpiritGrade);
        if (!gymBase.allowPrimalEnchant) {
            axie.primalEnchantKey = "null";
        }
    }

    /// <summary>
    /// Always returns three entries, one for each team slot, with a null team giving three nulls. A
    /// slot with no mana core from its axie is filled from the team's manaCoreIds list at the same
    /// index. For example, if only slot 1 is empty and the ids resolve to [A, B, C], slot 1 becomes
    /// B.
    /// </summary>
    private List<ManaCoreObj> BuildManaCoreListFromTeam(TeamSetupObj teamSetupObj) {
        List<Axie> axies = new List<Axie>();
        axies.Add(teamSetupObj != null ? teamSetupObj.axie1State : null);
        axies.Add(teamSetupObj != null ? teamSetupObj.axie2State : null);
        axies.Add(teamSetupObj != null ? teamSetupObj.axie3State : null);

        List<ManaCoreObj> manaCoreList = BuildManaCoreListFromAxies(axies);
        List<ManaCoreObj> fallbackManaCores = AxieSessionHelper.GetManaCoresFromIds(teamSetupObj != null ? teamSetupObj.manaCoreIds : null);
        for (int i = 0; i < manaCoreList.Count; i++) {
            if (manaCoreList[i] == null && i < fallbackManaCores.Count) {
                manaCoreList[i] = fallbackManaCores[i];
            }
        }
        return manaCoreList;
    }

    /// <summary>
    /// Returns a one-element list with the mana core at the given team slot, or null when the index
    /// is outside the three slots.
    /// </summary>
    private List<ManaCoreObj> BuildSingleManaCoreListFromTeamIndex(TeamSetupObj teamSetupObj, int index) {
        List<ManaCoreObj> manaCoreList = BuildManaCoreListFromTeam(teamSetupObj);
        List<ManaCoreObj> singleManaCoreList = new List<ManaCoreObj>();
        singleManaCoreList.Add(manaCoreList != null && index >= 0 && index < manaCoreList.Count ? manaCoreList[index] : null);
        return singleManaCoreList;
    }

    /// <summary>
    /// Returns one entry per input axie, in the same order, so positions match the team. Each axie
    /// is checked in order: an account-item mana core that resolves to a base, then axie.manaCore,
    /// then a database lookup by effect id that is not blank and not "null". If none of these
    /// applies, the entry is null. A null list gives an empty result.
    /// </summary>
    private List<ManaCoreObj> BuildManaCoreListFromAxies(List<Axie> axies) {
        List<ManaCoreObj> manaCoreList = new List<ManaCoreObj>();
        if (axies == null) {
            return manaCoreList;
        }

        foreach (Axie axie in axies) {
            ManaCoreObj manaCore = null;
            if (axie != null && axie.manaCoreAccountItem != null) {
                ManaCoreObj fromAccountItem = new ManaCoreObj();
                fromAccountItem.ConvertFromAccountItem(axie.manaCoreAccountItem);
                // A converted account item counts only if it resolved a manaCoreBase. Otherwise
                // the next source is tried.
                manaCore = fromAccountItem.manaCoreBase != null ? fromAccountItem : null;
            }

            if (manaCore != null) {
                manaCoreList.Add(manaCore);
            } else if (axie != null && axie.manaCore != null) {
                manaCoreList.Add(axie.manaCore);
            } else if (axie != null && StringUtil.IsNotBlank(axie.manaCoreEffectBaseId) && !axie.manaCoreEffectBaseId.Equals("null")) {
                manaCoreList.Add(AxieDatabaseHelper.GetManaCoreFromEffectBaseId(axie.manaCoreEffectBaseId));
            } else {
                manaCoreList.Add(null);
            }
        }

        return manaCoreList;
    }

    /// <summary>
    /// Always returns exactly one entry. A blank or "null" id gives a list holding null, so player2
    /// still has one mana core slot for its single axie.
    /// </summary>
    private List<ManaCoreObj> BuildSingleManaCoreListFromEffectId(string manaCoreEffectBaseId) {
        List<ManaCoreObj> manaCoreList = new List<ManaCoreObj>();
        if (StringUtil.IsNotBlank(manaCoreEffectBaseId) && !manaCoreEffectBaseId.Equals("null")) {
            manaCoreList.Add(AxieDatabaseHelper.GetManaCoreFromEffectBaseId(manaCoreEffectBaseId));
        } else {
            manaCoreList.Add(null);
        }
        return manaCoreList;
    }

    /// <summary>
    /// Uses the trainer-specific mana core effect id when it is not blank, otherwise the gym's
    /// default trainer id. Returns null when there is no gym.
    /// </summary>
    private string GetDojoManaCoreEffectBaseId(GymObj dojo) {
        if (dojo == null) {
            return null;
        }

        if (StringUtil.IsNotBlank(dojo.trainerManaCoreEffectBaseId)) {
            return dojo.trainerManaCoreEffectBaseId;
        }

        return dojo.defaultTrainerManaCoreEffectBaseId;
    }

    /// <summary>
    /// Builds a new primal core that keeps the original core's base and account item but lowers its
    /// grade to fit the gym. The grade becomes min(core grade, gym maxPrimalGrade), then drops to
    /// the highest grade at or below that for which the base defines an effect. For example, grade
    /// 5 with gym maximum 3 and effects for grades 0 to 2 gives 2. No qualifying grade, or missing
    /// input, returns null.
    /// </summary>
    private PrimalCoreObj GetRestrictedSparDojoPrimalCore(PrimalCoreObj primalCore, GymBaseObj gymBase) {
        if (primalCore == null || gymBase == null || primalCore.primalCoreBase == null) {
            return null;
        }

        int restrictedGrade = Mathf.Min(primalCore.grade, gymBase.maxPrimalGrade);
        if (restrictedGrade < 0) {
            return null;
        }

        int availableGrade = GetHighestAvailablePrimalGrade(primalCore.primalCoreBase, restrictedGrade);
        if (availableGrade < 0) {
            return null;
        }

        PrimalCoreObj restrictedPrimalCore = new PrimalCoreObj();
        restrictedPrimalCore.grade = availableGrade;
        restrictedPrimalCore.primalCoreBase = primalCore.primalCoreBase;
        restrictedPrimalCore.accountItemObj = primalCore.accountItemObj;
        // The enchant is carried over only when the gym allows primal enchants.
        restrictedPrimalCore.primalEnchantBase = gymBase.allowPrimalEnchant ? primalCore.primalEnchantBase : null;
        // Called after grade and base are set, so the effect bases are read for the lowered grade.
        restrictedPrimalCore.GetPrimalEffectBases();

        return restrictedPrimalCore;
    }

    /// <summary>
    /// Searches downward from maxGrade for the first grade with a matching effect base. For
    /// example, maxGrade 4 with effects at grades 1 and 3 returns 3. Returns -1 when no grade from
    /// maxGrade down to 0 matches. Missing effect data returns maxGrade unchanged, so the cap alone
    /// decides the grade.
    /// </summary>
    private int GetHighestAvailablePrimalGrade(PrimalCoreBaseObj primalCoreBase, int maxGrade) {
        if (primalCoreBase == null || primalCoreBase.primalEffectBases == null || primalCoreBase.primalEffectBases.items == null) {
            return maxGrade;
        }

        for (int grade = maxGrade; grade >= 0; grade--) {
            foreach (PrimalEffectBaseObj primalEffectBase in primalCoreBase.primalEffectBases.items) {
                if (primalEffectBase != null && primalEffectBase.grade == grade) {
                    return grade;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Builds a ranked arena battle: the attacker's offense team as player1 against the defender's
    /// defense team as player2. The six axies are used as stored, with no cloning and no level
    /// caps. Primal core and meta lists are built per axie, and a null is added where an axie has
    /// none, so every list stays aligned with its team slots. Game modes from the session are
    /// applied and their panel is shown when there are any.
    /// </summary>
    public void InitiateArenaBattle () {
        ArenaProfileObj offArenaProfileObj = AxieSessionHelper.GetOffArenaProfile();
        ArenaProfileObj defArenaProfileObj = AxieSessionHelper.GetDefArenaProfile();

        AccountWalletMiniObj offWallet = offArenaProfileObj.AccountWallet;
        AccountWalletMiniObj defWallet = defArenaProfileObj.AccountWallet;

        TeamSetupObj offTeamSetupObj = offArenaProfileObj.offTeam;
        TeamSetupObj defTeamSetupObj = defArenaProfileObj.defTeam;
        
        currAxieList = new List<Axie>();

        currAxieList.Add(offTeamSetupObj.axie1State);
        currAxieList.Add(offTeamSetupObj.axie2State);
        currAxieList.Add(offTeamSetupObj.axie3State);
        
        currAxieList.Add(defTeamSetupObj.axie1State);
        currAxieList.Add(defTeamSetupObj.axie2State);
        currAxieList.Add(defTeamSetupObj.axie3State);

        // FetchDatabase receives all six axies before they are split into player1's and player2's
        // teams.
        AxieDatabaseHelper.FetchDatabase(currAxieList);

        battleState.player1.playerName = offWallet.nickname;
        battleState.player2.playerName = defWallet.nickname;

        List<Axie> offAxieList = new List<Axie>();
        List<Axie> defAxieList = new List<Axie>();

        int count = 0;

        foreach(Axie axie in currAxieList) {
            if(count < 3) {
                offAxieList.Add(axie);
            } else if(count >= 3 && count < 6) {
                defAxieList.Add(axie);
            }
            count += 1;
        }

        // => Set Player 1 axies
        battleState.player1.AddAxies(offAxieList);
        
        List<PrimalCoreObj> pc1List = new List<PrimalCoreObj>();
        List<MetaObj> metas1List = new List<MetaObj>();

        foreach(Axie axie in offAxieList) {
            // An effect id that is empty or the literal "null" gives no core. A lookup that
            // returns null is still added, so the slot stays aligned.
            if(axie.primalEffectId != null && axie.primalEffectId != "" && axie.primalEffectId != "null") {
                PrimalCoreObj pc = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(axie.primalEffectId);
                if(pc != null) {
                    if(axie.primalEnchantKey != null && axie.primalEnchantKey != "" && axie.primalEnchantKey != "null") {
                        PrimalEnchantBaseObj primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(axie.primalEnchantKey);
                        pc.primalEnchantBase = primalEnchantBase;    
                    }
                }
                pc1List.Add(pc);
            } else {
                pc1List.Add(null);
            }
            // A meta is created only when the axie's meta account item has a non-empty id.
            if(axie.metaAccountItem != null && axie.metaAccountItem.id != null && axie.metaAccountItem.id != "") {
                MetaObj m = new MetaObj(axie.metaAccountItem);
                metas1List.Add(m);
            } else {
                metas1List.Add(null);
            }
        }

        battleState.player1.SetPrimalCores(pc1List);
        battleState.player1.SetManaCores(BuildManaCoreListFromTeam(offTeamSetupObj));
        battleState.player1.SetMetas(metas1List);
        battleState.player1.SetConfigs(offTeamSetupObj.configs);
        battleState.player1.SetSkills(offTeamSetupObj.skills);

        // => Set Player 2 axies
        battleState.player2.AddAxies(defAxieList);

        List<PrimalCoreObj> pc2List = new List<PrimalCoreObj>();
        List<MetaObj> metas2List = new List<MetaObj>();

        foreach(Axie axie in defAxieList) {
            if(axie.primalEffectId != null && axie.primalEffectId != "" && axie.primalEffectId != "null") {
                PrimalCoreObj pc = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(axie.primalEffectId);
                if(pc != null) {
                    if(axie.primalEnchantKey != null && axie.primalEnchantKey != "" && axie.primalEnchantKey != "null") {
                        PrimalEnchantBaseObj primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(axie.primalEnchantKey);
                        pc.primalEnchantBase = primalEnchantBase;    
                    }   
                }
                pc2List.Add(pc);
            } else {
                pc2List.Add(null);
            }
            if(axie.metaAccountItem != null && axie.metaAccountItem.id != null && axie.metaAccountItem.id != "") {
                MetaObj m = new MetaObj(axie.metaAccountItem);
                metas2List.Add(m);
            } else {
                metas2List.Add(null);
            }
        }

        battleState.player2.SetPrimalCores(pc2List);
        battleState.player2.SetManaCores(BuildManaCoreListFromTeam(defTeamSetupObj));
        battleState.player2.SetMetas(metas2List);
        battleState.player2.SetConfigs(defTeamSetupObj.configs);
        battleState.player2.SetSkills(defTeamSetupObj.skills);

        if(AxieSessionHelper.GetModes() != null) {
            gameModes = AxieSessionHelper.GetModes();

            battleState.SetGameModes(gameModes);
            RefreshGameModes();

            // The mode selection panel is shown only when at least one mode exists. An empty list
            // is still stored on battleState.
            if(gameModes.Count > 0) {
                uiController.DisplayGameModePanel();
            }
        }

        APIHelper.SetAxieList(currAxieList);

        LoadingUpdate();
    }

    /// <summary>
    /// Builds a full three-axie team against the gym trainer. All four axies are passed through
    /// Clone() and SetMaxLevels with the gym caps. The first three go to player1, and the trainer,
    /// at position 3, goes to player2. The trainer's primal core, mana core, meta, config and
    /// skills are resolved with the same rules as in the spar dojo, except that the meta comes from
    /// trainerMetaAccountItem.
    /// </summary>
    public void InitiateDojoBattle () {
        APIHelper.GetAxieList();

        TeamSetupObj offTeamSetupObj = AxieSessionHelper.GetDojoOffTeam();
        GymObj dojo = AxieSessionHelper.GetTrainingGym();
        GymBaseObj gymBase = dojo.gymBaseObj;
        Axie dojoMaster = dojo.trainer;
        dojoMaster.isBoss = true;
        dojoMaster.bossModifier = AxieFormulaHelper.GetBossModifier();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        int maxBaseLevel = gymBase.maxBaseLevel > 0 ? gymBase.maxBaseLevel : AxieDatabaseHelper.GetMaxLevel();
        int maxPartLevel = gymBase.maxPartLevel > 0 ? gymBase.maxPartLevel : AxieDatabaseHelper.GetMaxPartLevel();
        
        currAxieList = new List<Axie>();

        currAxieList.Add(offTeamSetupObj.axie1State);
        currAxieList.Add(offTeamSetupObj.axie2State);
        currAxieList.Add(offTeamSetupObj.axie3State);

        currAxieList.Add(dojoMaster);

        AxieDatabaseHelper.FetchDatabase(currAxieList);

        battleState.player1.playerName = accountWallet.nickname;
        battleState.player2.playerName = dojo.name;

        List<Axie> offAxieList = new List<Axie>();
        List<Axie> defAxieList = new List<Axie>();

        int count = 0;

        foreach(Axie a in currAxieList) {
            Axie axie = a.Clone();
            axie.SetMaxLevels(maxBaseLevel, maxPartLevel);
            if(count < 3) {
                offAxieList.Add(axie);
            } else if(count >= 3 && count < 6) {
                defAxieList.Add(axie);
            }
            count += 1;
        }

        // => Set Player 1 axies
        battleState.player1.AddAxies(offAxieList);

        List<PrimalCoreObj> pc1List = new List<PrimalCoreObj>();
        List<MetaObj> metas1List = new List<MetaObj>();

        foreach(Axie axie in offAxieList) {
            if(axie.primalEffectId != null && axie.primalEffectId != "" && axie.primalEffectId != "null") {
                PrimalCoreObj pc = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(axie.primalEffectId);
                if(pc != null) {
                    if(axie.primalEnchantKey != null && axie.primalEnchantKey != "" && axie.primalEnchantKey != "null") {
                        PrimalEnchantBaseObj primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(axie.primalEnchantKey);
                        pc.primalEnchantBase = primalEnchantBase;    
                    }
                }
                pc1List.Add(pc);
            } else {
                pc1List.Add(null);
            }
            if(axie.metaAccountItem != null && axie.metaAccountItem.id != null && axie.metaAccountItem.id != "") {
                MetaObj m = new MetaObj(axie.metaAccountItem);
                metas1List.Add(m);
            } else {
                metas1List.Add(null);
            }
        }

        battleState.player1.SetPrimalCores(pc1List);
        battleState.player1.SetManaCores(BuildManaCoreListFromTeam(offTeamSetupObj));
        battleState.player1.SetMetas(metas1List);
        battleState.player1.SetConfigs(offTeamSetupObj.configs);
        battleState.player1.SetSkills(offTeamSetupObj.skills);

        // => Set Player 2 axies
        battleState.player2.AddAxies(defAxieList);
        
        if(dojo.gymTrainerPrimalEffectId != null && dojo.gymTrainerPrimalEffectId != "" && dojo.gymTrainerPrimalEffectId != "null") {
            PrimalCoreObj primalCore = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(dojo.gymTrainerPrimalEffectId);
            if (primalCore != null && StringUtil.IsNotBlank(dojo.trainerPrimalEnchantKey) && !dojo.trainerPrimalEnchantKey.Equals("null")) {
                primalCore.primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(dojo.trainerPrimalEnchantKey);
            }
            List<PrimalCoreObj> dojoPrimalCore = new List<PrimalCoreObj>();
            dojoPrimalCore.Add(primalCore);
            battleState.player2.SetPrimalCores(dojoPrimalCore);
        }
        battleState.player2.SetManaCores(BuildSingleManaCoreListFromEffectId(GetDojoManaCoreEffectBaseId(dojo)));
        // The trainer meta is set only when both trainerMetaId and the attached account item with
        // an id are present. Otherwise player2's metas are left unset.
        if(dojo.trainerMetaId != null && dojo.trainerMetaId != "" && dojo.trainerMetaId != "null" && dojo.trainerMetaAccountItem != null && dojo.trainerMetaAccountItem.id != null) {
            MetaObj meta = new MetaObj(dojo.trainerMetaAccountItem);
            List<MetaObj> dojoMeta = new List<MetaObj>();
            dojoMeta.Add(meta);
            battleState.player2.SetMetas(dojoMeta);
        }
        if(dojo.trainerConfig != null && dojo.trainerConfig != "" && dojo.trainerConfig != "null") {
            battleState.player2.SetConfigs(dojo.trainerConfig);
        } else {
            battleState.player2.SetConfigs("null");
        }
        if(dojo.trainerSkill != null && dojo.trainerSkill != "" && dojo.trainerSkill != "null") {
            battleState.player2.SetSkills(dojo.trainerSkill);
        } else {
            battleState.player2.SetSkills("00:00:00:00:00:00");
        }

        APIHelper.SetAxieList(currAxieList);

        if(AxieSessionHelper.GetModes() != null) {
            gameModes = AxieSessionHelper.GetModes();

            battleState.SetGameModes(gameModes);
            RefreshGameModes();

            if(gameModes.Count > 0) {
                uiController.DisplayGameModePanel();
            }
        }

        LoadingUpdate();
    }

    /// <summary>
    /// Builds the solo dojo battle: the team axie whose id matches the stored solo id, against the
    /// trainer. The solo axie is found in slot 1, 2 or 3, and soloAxieIndex (0, 1 or 2) then
    /// selects the matching mana core, config and skill entries. The solo axie is flagged as boss
    /// on the team setup object itself. Player1's primal core and meta are added only for an axie
    /// whose id equals the solo id.
    /// </summary>
    public void InitiateDojoBattleSolo () {
        APIHelper.GetAxieList();

        TeamSetupObj offTeamSetupObj = AxieSessionHelper.GetDojoOffTeam();
        GymObj dojo = AxieSessionHelper.GetTrainingGym();
        GymBaseObj gymBase = dojo.gymBaseObj;
        Axie dojoMaster = dojo.trainer;
        dojoMaster.isBoss = true;
        dojoMaster.bossModifier = AxieFormulaHelper.GetBossModifier();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        int maxBaseLevel = gymBase.maxBaseLevel > 0 ? gymBase.maxBaseLevel : AxieDatabaseHelper.GetMaxLevel();
        int maxPartLevel = gymBase.maxPartLevel > 0 ? gymBase.maxPartLevel : AxieDatabaseHelper.GetMaxPartLevel();

        currAxieList = new List<Axie>();

        string soloAxieId = AxieSessionHelper.GetSoloAxieId();

        Axie soloAxie = null;
        int soloAxieIndex = 0;
        // Slots are checked in order and the first id match wins. Each slot's axie must exist,
        // because its id is read directly.
        if(offTeamSetupObj.axie1State.id.Equals(soloAxieId)) {
            soloAxie = offTeamSetupObj.axie1State;
        } else if(offTeamSetupObj.axie2State.id.Equals(soloAxieId)) {
            soloAxie = offTeamSetupObj.axie2State;
            soloAxieIndex = 1;
        } else if(offTeamSetupObj.axie3State.id.Equals(soloAxieId)) {
            soloAxie = offTeamSetupObj.axie3State;
            soloAxieIndex = 2;
        }
        soloAxie.isBoss = true;
        soloAxie.bossModifier = AxieFormulaHelper.GetBossModifier();

        currAxieList.Add(soloAxie);
        currAxieList.Add(dojoMaster);

        AxieDatabaseHelper.FetchDatabase(currAxieList);

        battleState.player1.playerName = accountWallet.nickname;
        battleState.player2.playerName = dojo.name;

        List<Axie> offAxieList = new List<Axie>();
        List<Axie> defAxieList = new List<Axie>();

        int count = 0;

        foreach(Axie a in currAxieList) {
            Axie axie = a.Clone();
            axie.SetMaxLevels(maxBaseLevel, maxPartLevel);
            // Entry 0 (the solo axie) goes to player1 and entry 1 (the trainer) goes to player2.
            // Each is passed through Clone() and SetMaxLevels with the gym caps.
            if(count < 1) {
                offAxieList.Add(axie);
            } else if(count >= 1 && count < 2) {
                defAxieList.Add(axie);
            }
            count += 1;
        }

        // => Set Player 1 axies
        battleState.player1.AddAxies(offAxieList);

        List<PrimalCoreObj> pc1List = new List<PrimalCoreObj>();
        List<MetaObj> metas1List = new List<MetaObj>();

        foreach(Axie axie in offAxieList) {
            if(axie.id.Equals(soloAxieId)) {
                if(axie.primalEffectId != null && axie.primalEffectId != "" && axie.primalEffectId != "null") {
                    PrimalCoreObj pc = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(axie.primalEffectId);
                    if(pc != null) {
                        if(axie.primalEnchantKey != null && axie.primalEnchantKey != "" && axie.primalEnchantKey != "null") {
                            PrimalEnchantBaseObj primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(axie.primalEnchantKey);
                            pc.primalEnchantBase = primalEnchantBase;    
                        }
                    }
                    pc1List.Add(pc);
                } else {
                    pc1List.Add(null);
                }
                if(axie.metaAccountItem != null && axie.metaAccountItem.id != null && axie.metaAccountItem.id != "") {
                    MetaObj m = new MetaObj(axie.metaAccountItem);
                    metas1List.Add(m);
                } else {
                    metas1List.Add(null);
                }
            } else {
                continue;
            }
        }
        
        battleState.player1.SetPrimalCores(pc1List);
        // The mana core is taken from the solo axie's team slot, using the same per-slot fallback
        // rules as a full team.
        battleState.player1.SetManaCores(BuildSingleManaCoreListFromTeamIndex(offTeamSetupObj, soloAxieIndex));
        battleState.player1.SetMetas(metas1List);
        // For example, configs "a,b,c" with soloAxieIndex 1 gives player1 the config "b".
        battleState.player1.SetConfigs(ExtractForIndex(offTeamSetupObj.configs, soloAxieIndex, ','));
        battleState.player1.SetSkills(ExtractForIndex(offTeamSetupObj.skills, soloAxieIndex, ','));

        // => Set Player 2 axies
        battleState.player2.AddAxies(defAxieList);
        
        if(dojo.gymTrainerPrimalEffectId != null && dojo.gymTrainerPrimalEffectId != "" && dojo.gymTrainerPrimalEffectId != "null") {
            PrimalCoreObj primalCore = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(dojo.gymTrainerPrimalEffectId);
            if (primalCore != null && StringUtil.IsNotBlank(dojo.trainerPrimalEnchantKey) && !dojo.trainerPrimalEnchantKey.Equals("null")) {
                primalCore.primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(dojo.trainerPrimalEnchantKey);
            }
            List<PrimalCoreObj> dojoPrimalCore = new List<PrimalCoreObj>();
            dojoPrimalCore.Add(primalCore);
            battleState.player2.SetPrimalCores(dojoPrimalCore);
        }
        battleState.player2.SetManaCores(BuildSingleManaCoreListFromEffectId(GetDojoManaCoreEffectBaseId(dojo)));
        if(dojo.trainerMetaId != null && dojo.trainerMetaId != "" && dojo.trainerMetaId != "null" && dojo.trainerMetaAccountItem != null && dojo.trainerMetaAccountItem.id != null) {
            MetaObj meta = new MetaObj(dojo.trainerMetaAccountItem);
            List<MetaObj> dojoMeta = new List<MetaObj>();
            dojoMeta.Add(meta);
            battleState.player2.SetMetas(dojoMeta);
        }
        if(dojo.trainerConfig != null && dojo.trainerConfig != "" && dojo.trainerConfig != "null") {
            battleState.player2.SetConfigs(dojo.trainerConfig);
        } else {
            battleState.player2.SetConfigs("null");
        }
        if(dojo.trainerSkill != null && dojo.trainerSkill != "" && dojo.trainerSkill != "null") {
            battleState.player2.SetSkills(dojo.trainerSkill);
        } else {
            battleState.player2.SetSkills("00:00:00:00:00:00");
        }

        APIHelper.SetAxieList(currAxieList);

        if(AxieSessionHelper.GetModes() != null) {
            gameModes = AxieSessionHelper.GetModes();

            battleState.SetGameModes(gameModes);
            RefreshGameModes();

            if(gameModes.Count > 0) {
                uiController.DisplayGameModePanel();
            }
        }

        // Second of the two dojo loading steps. It fills the counter, so LoadingFinish runs from
        // here.
        LoadingUpdate();
    }

    /// <summary>
    /// Splits the string on the delimiter and returns the field at the given position. For example,
    /// "x,y,z" at index 2 returns "z". In the loading paths here, an index past the last field
    /// throws, and the surrounding try blocks turn that into FailBattleLoading.
    /// </summary>
    public string ExtractForIndex(string fullString, int index, char delimiter) {
        string[] split = fullString.Split(delimiter);
        return split[index];
    }

    /// <summary>
    /// PVE version of the dojo wallet refresh. It fails the load at once when there is no account
    /// id, and otherwise continues in CheckGetAccountWalletAndInitiatePVEBattle.
    /// </summary>
    public void InitiateGetAccountWalletPVE() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (APIHelper.instance == null || accountWallet == null || string.IsNullOrEmpty(accountWallet.id)) {
            FailBattleLoading("Unable to refresh the battle wallet because the current account is missing.", null);
            return;
        }

        APIHelper.GetAccountWallet(accountWallet.id, true, CheckGetAccountWalletAndInitiatePVEBattle);
    }

    /// <summary>
    /// First of the two boss raid or wild hunt loading steps. The wallet is stored and counted,
    /// then InitiatePVEBattle adds the second step. It uses the same response checks and early
    /// returns as the dojo callback.
    /// </summary>
    public void CheckGetAccountWalletAndInitiatePVEBattle() {
        if (loadingFailed) {
            return;
        }

        GetAccountWalletResponseWrapper responseWrapper = APIHelper.instance != null ? APIHelper.instance.getAccountWalletResponseWrapper : null;
        AccountWalletObj accountWallet = responseWrapper != null && responseWrapper.response != null && responseWrapper.response.data != null ? responseWrapper.response.data.getAccountWallet : null;

        if (responseWrapper == null || responseWrapper.resultCode != "0" || accountWallet == null) {
            string resultMessage = responseWrapper != null ? responseWrapper.resultMessage : "No response";
            FailBattleLoading("Unable to refresh the battle wallet: " + resultMessage + ".", null);
            return;
        }

        try {
            AxieSessionHelper.SetAccountWallet(accountWallet);
            LoadingUpdate();

            if (loadingFailed) {
                return;
            }

            InitiatePVEBattle();
        } catch (Exception exception) {
            FailBattleLoading("Unable to build the PVE battle from the refreshed wallet.", exception);
        }
    }

    /// <summary>
    /// Builds a player-versus-monsters battle from the current stage. If the stage, wallet, account
    /// stats, default team or battle session is missing, the load fails.
    /// </summary>
    public void InitiatePVEBattle() {
        AxieStage axieStage = AxieSessionHelper.GetAxieStage();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();

        TeamSetupObj offTeamSetupObj = AxieSessionHelper.GetDefaultTeam();
        if (axieStage == null || accountWallet == null || accountWallet.AccountStat == null || offTeamSetupObj == null || AxieSessionHelper.GetBattleSession() == null) {
            FailBattleLoading("Unable to initialize PVE battle because required stage, wallet, team, or session data is missing.", null);
            return;
        }

		List<Axie> playerTeamAxies = new List<Axie>();
		List<Axie> currentTeamAxies = AxieSessionHelper.GetDefaultTeamAxies();
		if (currentTeamAxies != null) {
			// Takes up to the first three team entries and skips nulls. For example, [A, null, C,
			// D] gives A and C.
			for (int i = 0; i < currentTeamAxies.Count && i < 3; i++) {
				if (currentTeamAxies[i] != null) {
					playerTeamAxies.Add(currentTeamAxies[i]);
				}
			}
		}

		List<Axie> enemyTeamAxies = new List<Axie>();
		// A boss raid has one enemy and a wild hunt up to three. The loop skips null monsters
		// until enough are found, so [null, M1, M2, M3] gives M1, M2 and M3.
		int enemyTeamCount = AxieSessionHelper.IsBossRaid() ? 1 : 3;
		if (axieStage != null && axieStage.monsters != null) {
			for (int i = 0; i < axieStage.monsters.Count && enemyTeamAxies.Count < enemyTeamCount; i++) {
				if (axieStage.monsters[i] != null) {
					enemyTeamAxies.Add(axieStage.monsters[i]);
				}
			}
		}

		// Either side being empty ends the load instead of starting a battle with no opponents.
		if (playerTeamAxies.Count == 0 || enemyTeamAxies.Count == 0) {
			FailBattleLoading("Unable to initialize PVE battle because the player or enemy team is empty.", null);
			return;
		}

        currAxieList = new List<Axie>();

		currAxieList.AddRange(playerTeamAxies);
		currAxieList.AddRange(enemyTeamAxies);

        battleState.player1.playerName = accountWallet.nickname;
        if (AxieSessionHelper.IsBossRaid()) {
            BossRaidData raidContext = AxieSessionHelper.GetBossRaidContext();
            // The boss raid display name comes from the raid context when available, otherwise the
            // fixed text "Boss Raid". Wild hunt names the opponent by stage number, for example
            // "Wild Hunt Stage 7".
            battleState.player2.playerName = raidContext != null && raidContext.bossRaidBase != null
                ? raidContext.bossRaidBase.GetDisplayName()
                : "Boss Raid";
        } else {
            battleState.player2.playerName = "Wild Hunt Stage " + axieStage.stageNo;
        }

        // => Set axies
		battleState.player1.AddAxies(playerTeamAxies);
        battleState.player1.SetPrimalCores(AxieSessionHelper.GetDefaultTeamPrimalCores());
        battleState.player1.SetManaCores(AxieSessionHelper.GetDefaultTeamManaCores());
        battleState.player1.SetMetas(AxieSessionHelper.GetDefaultTeamMetas());
        battleState.player1.SetConfigs(offTeamSetupObj.configs);
        battleState.player1.SetSkills(offTeamSetupObj.skills);

		battleState.player2.AddAxies(enemyTeamAxies);

        if (AxieSessionHelper.IsBossRaid()) {
            // Only in boss raid does the enemy get configs, built from each monster's config. Its
            // input controller is also switched to automatic Hard AI.
            battleState.player2.SetConfigs(BuildEnemyConfigs(enemyTeamAxies));
            battleState.player2.inputController.isAuto = true;
            battleState.player2.inputController.aiType = AIType.Hard;
        }

        List<PrimalCoreObj> pc2List = new List<PrimalCoreObj>();
        List<MetaObj> metas2List = new List<MetaObj>();

        foreach(Axie axie in enemyTeamAxies) {
            if(axie.primalEffectId != null && axie.primalEffectId != "" && axie.primalEffectId != "null") {
                PrimalCoreObj pc = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(axie.primalEffectId);
                if(pc != null) {
                    if(axie.primalEnchantKey != null && axie.primalEnchantKey != "" && axie.primalEnchantKey != "null") {
                        PrimalEnchantBaseObj primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(axie.primalEnchantKey);
                        pc.primalEnchantBase = primalEnchantBase;    
                    }   
                }
                pc2List.Add(pc);
            } else {
                pc2List.Add(null);
            }
            // Enemies never get metas. One null is added per enemy so the list matches the team
            // size.
            metas2List.Add(null);
        }

        battleState.player2.SetPrimalCores(pc2List);
        // Enemy mana cores come from the monster axies themselves, in team order.
        battleState.player2.SetManaCores(BuildManaCoreListFromAxies(enemyTeamAxies));
        battleState.player2.SetMetas(metas2List);

        APIHelper.SetAxieList(currAxieList);

        uiController.HideGameModePanel();

        LoadingUpdate();
    }

	/// <summary>
	/// Joins each axie's config with commas, writing the literal "null" for a missing axie or an
	/// empty config. For example, [c1, null, c3] becomes "c1,null,c3".
	/// </summary>
	private string BuildEnemyConfigs(List<Axie> axies) {
		List<string> configList = new List<string>();
		for (int i = 0; i < axies.Count; i++) {
			string config = axies[i] != null ? axies[i].config : null;
			configList.Add(string.IsNullOrEmpty(config) ? "null" : config);
		}
		return string.Join(",", configList.ToArray());
	}

	/// <summary>
	/// Handles the get-all response. On result code "0" it stores the data, then builds the current
	/// competition match if one exists, otherwise a random team battle. Any other result goes to
	/// MainMenu.
	/// </summary>
	public void SetGetAllAndInitiateLoadAxiesList() {
		Debug.Log("SetGetAllAndInitiateLoadAxiesList");
        if (APIHelper.instance.getAllResponse != null && APIHelper.instance.getAllResponse.resultCode.Equals("0")) {
            Debug.Log("Set");
            AxieDatabaseHelper.SetGetAllData(APIHelper.instance.getAllResponse.data);
            if(AxieSessionHelper.instance.competition != null) {
           		CompetitionMatchObj match = AxieSessionHelper.instance.competition.GetCurrentMatch();
                if(match != null) {
                    InitiateCompetitionMatch(match);
                } else {
                    InitiatePVPRandomTeam();
                }
            } else {
                InitiatePVPRandomTeam();
            }
		} else {
			BackToLogin();
		}
	}

    /// <summary>
    /// Sets up a spectated match between two stored teams. Both sides are automatic Hard AI with
    /// their input controllers disabled, and LoadingFinish later turns the controllers on. The list
    /// sent to APIHelper also holds both profile axies, but only the match axies go to
    /// FetchDatabase.
    /// </summary>
    public void InitiateCompetitionMatch(CompetitionMatchObj match) {
        Debug.Log("InitiateCompetitionMatch");
        List<Axie> axieList = new List<Axie>();
        List<Axie> matchAxieList = new List<Axie>();

        TeamObj player1 = match.player1;
        TeamObj player2 = match.player2;

        matchAxieList.AddRange(player1.axies);
        matchAxieList.AddRange(player2.axies);

        axieList.AddRange(matchAxieList);
        axieList.Add(player1.profileAxie);
        axieList.Add(player2.profileAxie);

        AxieDatabaseHelper.FetchDatabase(matchAxieList);

        List<Axie> player1axieList = player1.axies;
        List<Axie> player2axieList = player2.axies;

        battleState.player1.AddAxies(player1axieList);
        battleState.player1.SetManaCores(BuildManaCoreListFromAxies(player1axieList));
        battleState.player1.inputController.isAuto = true;
        battleState.player1.inputController.aiType = AIType.Hard;
        battleState.player1.inputController.enabled = false;
        battleState.player1.playerName = player1.accountWalletObj.nickname;
        uiController.player1ProfileAxie = player1.profileAxie;

        battleState.player2.AddAxies(player2axieList);
        battleState.player2.SetManaCores(BuildManaCoreListFromAxies(player2axieList));
        battleState.player2.inputController.isAuto = true;
        battleState.player2.inputController.aiType = AIType.Hard;
        battleState.player2.inputController.enabled = false;
        battleState.player2.playerName = player2.accountWalletObj.nickname;
        uiController.player2ProfileAxie = player2.profileAxie;

        APIHelper.SetAxieList(axieList);

        // The loading total is one more than the axie count, and one step counts as done already.
        // For example, 3 + 3 axies plus 2 profiles gives max 9 starting at 1, so eight more
        // LoadingUpdate calls are needed before LoadingFinish.
        BeginLoading(axieList.Count + 1, 1);

        Debug.Log("Complete InitiateCompetitionMatch");		

    }

    /// <summary>
    /// Picks two different teams at random and sets them against each other as automatic Hard AI,
    /// with input controllers disabled until loading finishes.
    /// </summary>
    public void InitiatePVPRandomTeam() {
        Debug.Log("InitiatePVPRandomTeam");
        List<TeamObj> randomTeamObjs = AxieDatabaseHelper.GetTeamList();
        List<Axie> randomAxies = new List<Axie>();
        List<Axie> axies = new List<Axie>();

        int i = UnityEngine.Random.Range(0, randomTeamObjs.Count);
        int j = UnityEngine.Random.Range(0, randomTeamObjs.Count);

        // Draws j again until it differs from i, so the team list must hold at least two teams.
        while(j.Equals(i)) {
            j = UnityEngine.Random.Range(0, randomTeamObjs.Count);
        }

        axies.AddRange(randomTeamObjs[i].axies);
        axies.AddRange(randomTeamObjs[j].axies);

        randomAxies.AddRange(axies);
        randomAxies.Add(randomTeamObjs[i].profileAxie);
        randomAxies.Add(randomTeamObjs[j].profileAxie);

        AxieDatabaseHelper.FetchDatabase(axies);

        List<Axie> offAxieList = randomTeamObjs[i].axies;
        List<Axie> defAxieList = randomTeamObjs[j].axies;

        battleState.player1.AddAxies(offAxieList);
        battleState.player1.inputController.isAuto = true;
        battleState.player1.inputController.aiType = AIType.Hard;
        battleState.player1.inputController.enabled = false;
        battleState.player1.playerName = randomTeamObjs[i].accountWalletObj.nickname;
        uiController.player1ProfileAxie = randomTeamObjs[i].profileAxie;

        battleState.player2.AddAxies(defAxieList);
        battleState.player2.inputController.isAuto = true;
        battleState.player2.inputController.aiType = AIType.Hard;
        battleState.player2.inputController.enabled = false;
        battleState.player2.playerName = randomTeamObjs[j].accountWalletObj.nickname;
        uiController.player2ProfileAxie = randomTeamObjs[j].profileAxie;

        APIHelper.SetAxieList(randomAxies);

        // Same counting as the competition match: every axie in randomAxies, profiles included,
        // plus one step already counted as done.
        BeginLoading(randomAxies.Count + 1, 1);

        Debug.Log("Complete InitiatePVPRandomTeam");		

    }

    /// <summary>
    /// Adds one loading step, capped at the maximum, and refreshes the loading bar. The step that
    /// reaches the maximum runs LoadingFinish. Calls after a failure or after finishing do nothing,
    /// so extra calls cannot start the battle twice.
    /// </summary>
    public void LoadingUpdate () {
        if (loadingFailed || loadingFinished) {
            return;
        }

        battleLoadCount = Mathf.Min(battleLoadCount + 1, battleLoadMaxCount);

        try {
            uiController.SyncLoadingUI(battleLoadCount, battleLoadMaxCount);

            if (battleLoadCount >= battleLoadMaxCount) {
                LoadingFinish();
            }
        } catch (Exception exception) {
            FailBattleLoading("Battle initialization failed while completing the loading sequence.", exception);
        }
    }

    public void InitializeBlitzMode() {
        // Blitz is locked unless the season pass flag is above 0. A locked account has fast mode
        // turned off in the session, so a stored preference cannot bypass the lock.
        bool isBlitzLocked = (AxieSessionHelper.GetAccountWallet().AccountStat.seasonPassEnabled > 0) ? false : true;
        if(!isBlitzLocked) {
            bool isBlitzEnabled = AxieSessionHelper.GetFastMode();

            uiController.UpdateBlitzMode(isBlitzLocked, isBlitzEnabled);
        } else {
            uiController.UpdateBlitzMode(isBlitzLocked, false);
            AxieSessionHelper.SetFastMode(false);
        }

        // The resulting fast-mode setting is pushed to TimerConstants in every case.
        ActivateBlitzMode();
    }

    /// <summary>
    /// Auto battle is unlocked when the auto-battle end date is later than the local clock, or when
    /// the premium flag is above 0. When locked, the stored preference is forced off and the UI
    /// shows it locked.
    /// </summary>
    public void InitializeAutoBattle() {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        bool isAutoBattleLocked = true;

        if(accountStat.autoBattleEndDate > 0) {
            DateTime autoBattleEndDate = DateUtil.UnixTimeStampToDateTime(accountStat.autoBattleEndDate);
            DateTime currentDateTime = System.DateTime.Now;

            if(autoBattleEndDate > currentDateTime) {
                isAutoBattleLocked = false;
            }
        }
        if(accountStat.autoBattlePremiumEnabled > 0) { isAutoBattleLocked = false; }

        if(!isAutoBattleLocked) {
            bool isAutoBattleEnabled = AxieSessionHelper.GetAutoBattle();

            uiController.UpdateAutoBattle(isAutoBattleLocked, isAutoBattleEnabled);
        } else {
            uiController.UpdateAutoBattle(isAutoBattleLocked, false);
            AxieSessionHelper.SetAutoBattle(false);
        }

        ActivateAutoBattle();
    }

    public void AddAutoRetry() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The starting value of 100 is replaced in both branches. In arena the cap is the smaller
        // of the challenges left today and the auth badges held. Elsewhere it is the available
        // energy.
        int maxAutoRetryCount = 100;
        if(AxieSessionHelper.IsArena()) {
            int arenaMaxCount = AxieFormulaHelper.GetArenaChallengeLimit();
            int currentArenaCount = AxieSessionHelper.GetAccountWallet().AccountStat.dailyArenaCount;
            int remainingCount = arenaMaxCount - currentArenaCount;
            int currentAuthQuantity = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge);
            maxAutoRetryCount = Mathf.Min(remainingCount, currentAuthQuantity);
        } else {
            maxAutoRetryCount = AxieSessionHelper.GetAvailableEnergy();
        }
        
        int autoRetryCount = AxieSessionHelper.GetAutoRetry();
        // The step grows with the count: +1 below 10, +5 from 10 to 49, +10 from 50 up. For
        // example, 48 becomes 53, and with only 50 energy it is clamped to 50.
        if(autoRetryCount >= 50) {
            autoRetryCount += 10;
        } else if(autoRetryCount >= 10 && autoRetryCount < 50) {
            autoRetryCount += 5;
        } else {
            autoRetryCount += 1;
        }

        autoRetryCount = Mathf.Clamp(autoRetryCount, 0, maxAutoRetryCount);

        RefreshAutoRetry(autoRetryCount);
    }

    /// <summary>
    /// Steps down by 10 above 50, by 5 from 11 to 50, and by 1 at 10 or below, then clamps to [0,
    /// 100]. For example, 55 becomes 45, 50 becomes 45, 10 becomes 9, and 0 stays 0.
    /// </summary>
    public void MinusAutoRetry() {
        int autoRetryCount = AxieSessionHelper.GetAutoRetry();
        if(autoRetryCount > 50) {
            autoRetryCount -= 10;
        } else if(autoRetryCount > 10 && autoRetryCount <= 50) {
            autoRetryCount -= 5;
        } else {
            autoRetryCount -= 1;
        }

        autoRetryCount = Mathf.Clamp(autoRetryCount, 0, 100);

        RefreshAutoRetry(autoRetryCount);
    }

    /// <summary>
    /// Switches auto-retry off when it is on. When it is off, it becomes 10, limited by the same
    /// arena or energy cap as AddAutoRetry. For example, with 4 energy it becomes 4.
    /// </summary>
    public void ToggleAutoRetry() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int autoRetryCount = AxieSessionHelper.GetAutoRetry();
        if(autoRetryCount > 0) {
            autoRetryCount = 0;
        } else {
            int maxAutoRetryCount = 100;
            if(AxieSessionHelper.IsArena()) {
                int arenaMaxCount = AxieFormulaHelper.GetArenaChallengeLimit();
                int currentArenaCount = AxieSessionHelper.GetAccountWallet().AccountStat.dailyArenaCount;
                int remainingCount = arenaMaxCount - currentArenaCount;
                int currentAuthQuantity = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge);
                maxAutoRetryCount = Mathf.Min(remainingCount, currentAuthQuantity);
            } else {
                maxAutoRetryCount = AxieSessionHelper.GetAvailableEnergy();
            }

            autoRetryCount = Mathf.Clamp(autoRetryCount + 10, 0, maxAutoRetryCount);
        }

        RefreshAutoRetry(autoRetryCount);
    }

	/// <summary>
	/// Stores the new count, redraws the auto-retry controls, and restarts the countdown through
	/// ActivateAutoRetry. The count is stored even when the UI shows auto-retry as not allowed.
	/// </summary>
	public void RefreshAutoRetry(int autoRetryCount) {

        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        // Normal modes are allowed when energy is available, arena when an auth badge is held. The
        // premium flag is passed to the UI separately.
        bool isAllowedNormal = AxieSessionHelper.GetAvailableEnergy() > 0;
        bool isAllowedArena = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge) > 0;
        bool isAllowedPremium = accountStat.autoBattlePremiumEnabled > 0;

        if(AxieSessionHelper.IsArena()) {
            bool isAllowedAutoRetry = isAllowedArena && autoRetryCount > 0;

            AxieSessionHelper.SetAutoRetry(autoRetryCount);
            uiController.UpdateAutoRetry(isVictory, isAllowedArena, isAllowedPremium, isAllowedAutoRetry, autoRetryCount);
            ActivateAutoRetry();
        } else {
            bool isAllowedAutoRetry = isAllowedNormal && autoRetryCount > 0;

            AxieSessionHelper.SetAutoRetry(autoRetryCount);
            uiController.UpdateAutoRetry(isVictory, isAllowedNormal, isAllowedPremium, isAllowedAutoRetry, autoRetryCount);
            ActivateAutoRetry();
        }        
	}

    /// <summary>
    /// Resets the countdown to zero in both cases. The countdown only runs in Update when at least
    /// one auto-retry is stored.
    /// </summary>
    public void ActivateAutoRetry() {
        if(AxieSessionHelper.GetAutoRetry() > 0) {
            autoRetryTimer = 0;
            isWaitAutoRetry = true;
           	uiController.UpdateAutoRetrySlider(isVictory, autoRetryTimer, defaultRetryDuration);
        } else {
            autoRetryTimer = 0;
            isWaitAutoRetry = false;
           	uiController.UpdateAutoRetrySlider(isVictory, autoRetryTimer, defaultRetryDuration);
        }
    }

    /// <summary>
    /// Uses up one stored auto-retry and never goes below 0.
    /// </summary>
    public void ConsumeAutoRetry() {
        int availableRetry = AxieSessionHelper.GetAutoRetry();
        if(availableRetry > 0) {
            availableRetry -= 1;
        }
        AxieSessionHelper.SetAutoRetry(availableRetry);
    }

    /// <summary>
    /// Flips the stored auto-battle preference. The UI is shown unlocked because the toggle is only
    /// reached when auto battle is available.
    /// </summary>
    public void ToggleAutoBattle() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        bool isAutoBattleEnabled = AxieSessionHelper.GetAutoBattle();
        isAutoBattleEnabled = !isAutoBattleEnabled;
        AxieSessionHelper.SetAutoBattle(isAutoBattleEnabled);
        uiController.UpdateAutoBattle(false, isAutoBattleEnabled);
       
        ActivateAutoBattle();
    }

    public void ToggleBlitzMode() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        bool isBlitzEnabled = AxieSessionHelper.GetFastMode();
        isBlitzEnabled = !isBlitzEnabled;
        AxieSessionHelper.SetFastMode(isBlitzEnabled);
        uiController.UpdateBlitzMode(false, isBlitzEnabled);
        
        ActivateBlitzMode();
    }

    /// <summary>
    /// Only player1's controller follows the preference. Player2's automatic setting is left as the
    /// setup path set it.
    /// </summary>
    public void ActivateAutoBattle() {
        if(AxieSessionHelper.GetAutoBattle()) {
            battleState.player1.inputController.isAuto = true;
        } else {
            battleState.player1.inputController.isAuto = false;
        }
    }

    public void ActivateBlitzMode() {
        bool isBlitz = AxieSessionHelper.GetFastMode();

        TimerConstants.UpdateSpeed(isBlitz);
    }

	/// <summary>
	/// Runs once, after the last loading step. It enables both input controllers, draws the static
	/// UI, sets the battle deadline and the player toggles, then marks the battle Started. Update
	/// only processes events once the status is Started, and the two opening events are queued
	/// last.
	/// </summary>
	public void LoadingFinish () {
        if (!loadingFinished) {
            loadingFinished = true;
            battleState.player1.inputController.enabled = true;
            battleState.player2.inputController.enabled = true;
			
			uiController.LoadAxieImages();
			uiController.SyncStaticUI();

            // The deadline is the gym's next challenge date for spar dojo, 20 minutes from now for
            // spar arena, and the server battle session's expiry for every other mode.
            if (AxieSessionHelper.IsSparDojo()) {
                long sparSessionExpiryDate = AxieSessionHelper.GetTrainingGym().nextChallengeDate;
                battleLimitDateTime = DateUtil.UnixTimeStampToDateTime(sparSessionExpiryDate);
            } else if(AxieSessionHelper.IsSparArena()) {
                long sparSessionExpiryDate = DateUtil.AddMinutesToUnixTimestamp(DateUtil.GetCurrentUnixTimestamp(), 20);
                battleLimitDateTime = DateUtil.UnixTimeStampToDateTime(sparSessionExpiryDate);
            } else {
                battleLimitDateTime = DateUtil.UnixTimeStampToDateTime(AxieSessionHelper.GetBattleSession().expiryDate);
            }
            RefreshTimer();

            InitializeAutoBattle();
            InitializeBlitzMode();

            battleState.status = BattleStatus.Started;
            BattleEventHelper.EnqueueEvent(new InitializeBattleEvent());
            BattleEventHelper.EnqueueEvent(new SpawnGemsEvent());
        }

	}

    /// <summary>
    /// Converts the time left into whole minutes and seconds, folding hours into minutes. For
    /// example, 1 h 5 m 30 s shows as 65:30. After the deadline the parts turn negative, which
    /// CheckBattleExpired treats as expired.
    /// </summary>
    public void RefreshTimer() {
        DateTime currentTime = System.DateTime.Now;
        TimeSpan remainingTimeSpan = battleLimitDateTime - currentTime;
        int remainingHours = remainingTimeSpan.Hours;
        int remainingMinutes = remainingTimeSpan.Minutes;
        int remainingSeconds = remainingTimeSpan.Seconds;
        if(remainingHours > 0) {
            remainingMinutes += (60 * remainingHours);
        }
        // The locals hide the fields of the same names, so the fields are written explicitly
        // through this.
        this.remainingMinutes = remainingMinutes;
        this.remainingSeconds = remainingSeconds;
        uiController.SetTimerText(remainingMinutes, remainingSeconds);
    }

    /// <summary>
    /// Sends the end of a battle to the mode's server call. Boss raid and wild hunt use stopAPI, so
    /// only the first end signal sends a request. Dojo and arena send on every call. Spar needs no
    /// server call.
    /// </summary>
    public void InitiateEndGame(PlayerState loser) {
        if(AxieSessionHelper.IsBossRaid()) {
            if(!stopAPI) {
                stopAPI = true;
                EndBossRaidGame(loser);
            }
        } else if(AxieSessionHelper.IsWildHunt()) {
            if(!stopAPI) {
                stopAPI = true;
                EndGame(loser);
            }
        } else if(AxieSessionHelper.IsDojo()) {
            EndChallenge(loser);
        } else if(AxieSessionHelper.IsSparDojo() || AxieSessionHelper.IsSparArena()) {
            EndSpar();
        } else if(AxieSessionHelper.IsArena()) {
            EndArena(loser);
        }
    }

    /// <summary>
    /// Practice battles only freeze the board and both controllers and show the spar result. No
    /// server call is made.
    /// </summary>
    public void EndSpar() {
        isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

        uiController.DisplayEndSpar();
    }

    /// <summary>
    /// Freezes the battle and reports the dojo result. The loser index is 0 when player1 lost and 1
    /// otherwise. The battle state header is serialized to JSON, UTF-8 encoded and sent as Base64
    /// together with the wallet and session ids.
    /// </summary>
    public void EndChallenge (PlayerState loser) {
		isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        loserPlayer = loser;
        int playerIndex;

        if(loserPlayer.Equals(battleState.player1)) {
            playerIndex = 0;
        } else {
            playerIndex = 1;
        }

        EndChallengeRequest request = new EndChallengeRequest();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        battleStateHeader = battleState.ConvertToStateData();
        string battleStateString = JsonUtility.ToJson(battleStateHeader);
        string encodedBattleString = Convert.ToBase64String(Encoding.UTF8.GetBytes(battleStateString));

        EndChallengeRequestData data = new EndChallengeRequestData(
            accountWallet.id,
            battleSession.id,
            playerIndex,
            encodedBattleString
        );
        request.data = data;

        APIHelper.EndChallenge(request, CheckAndEndChallenge);		
	}

    /// <summary>
    /// On result code "0" it stores the returned session, where result 1 means victory, prepares
    /// the dojo result UI and queues the end-game event. Any other outcome goes to MainMenu.
    /// </summary>
    public void CheckAndEndChallenge () {
        if(APIHelper.instance.endChallengeResponse != null && APIHelper.instance.endChallengeResponse.resultCode.Equals("0")) {
            BattleSessionObj resultBattleSession = APIHelper.instance.endChallengeResponse.data.battleSession;
            GymObj dojo = AxieSessionHelper.GetTrainingGym();
            AxieSessionHelper.SetBattleSession(resultBattleSession);
            isVictory = (resultBattleSession.result == 1) ? true : false;            
            
            uiController.PrepareChallengeEndGame(isVictory, dojo, this);
            BattleEventHelper.EnqueueEvent(new BattleEndGameEvent());
            stopAPI = false;
        } else {
            Debug.LogError("Error ending battle");
            BackToLogin();
        }
    }

    public void SetDefaultedMasterAxie(int index) {
        defaultedMasterAxieIndex = index;
    }

    public void SelectMasterAxie(int index) {
        selectedMasterAxieIndex = index;
        uiController.SetMasterAxieSelected(index);
    }

    /// <summary>
    /// When the player picked a different master than the default, the SetDojoMaster request is
    /// sent and the result panel is prepared at once, but it is only shown from
    /// CheckAndDisplayVictoryDojo. When the choice is unchanged, the panel is shown right away.
    /// </summary>
    public void ConfirmMasterAxie() {
        if(selectedMasterAxieIndex != defaultedMasterAxieIndex) {
            uiController.DisplayConnectingPanel();
            InitiateSetDojoMaster();
            PrepareDojoMasterResult();
        } else {
            PrepareDojoMasterResult();
            uiController.DisplayEndChallengeDojo();
        }
    }

    public void PrepareDojoMasterResult() {
        GymObj dojo = AxieSessionHelper.GetTrainingGym();
        // The result panel always shows player1's first axie, whatever master was selected.
        Axie selectedAxie = battleState.player1.axies[0].axie;

		AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        List<AxpInfoObj> axpInfoList = null;
        // The experience details are optional. The panel receives null when the end-challenge
        // response has no data or no axpInfo.
        if(APIHelper.instance.endChallengeResponse.data != null && APIHelper.instance.endChallengeResponse.data.axpInfo != null) {
        	axpInfoList = APIHelper.instance.endChallengeResponse.data.axpInfo;
        }

        uiController.PrepareVictoryDojoPanel(dojo, selectedAxie, accountWalletObj, axpInfoList);
        
    }

    public void InitiateSetDojoMaster() {
        SetDojoMasterRequest request = new SetDojoMasterRequest();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        // The selected index points into player1's battle axies, so it must be within player1's
        // team.
        Axie selectedAxie = battleState.player1.axies[selectedMasterAxieIndex].axie;

        SetDojoMasterRequestData data = new SetDojoMasterRequestData(
            AxieSessionHelper.GetAccountWallet().id,
            battleSession.id,
            selectedAxie.id
        );
        request.data = data;

        APIHelper.SetDojoMaster(request, CheckAndDisplayVictoryDojo);       
    }

    public void CheckAndDisplayVictoryDojo () {
        if(APIHelper.instance.setDojoMasterResponse != null && APIHelper.instance.setDojoMasterResponse.resultCode.Equals("0")) {
            uiController.HideConnectingPanel();
            uiController.DisplayEndChallengeDojo();            
        } else {
            Debug.LogError("Error setting dojo master");
            BackToLogin();
        }
    }

    /// <summary>
    /// Reports the arena result with the same loser-index rule and encoded battle state as
    /// EndChallenge. CheckAndEndArena then reads the response.
    /// </summary>
    public void EndArena (PlayerState loser) {
		isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        loserPlayer = loser;
        int playerIndex;

        if(loserPlayer.Equals(battleState.player1)) {
            playerIndex = 0;
        } else {
            playerIndex = 1;
        }

        EndArenaRequest request = new EndArenaRequest();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        battleStateHeader = battleState.ConvertToStateData();
        string battleStateString = JsonUtility.ToJson(battleStateHeader);
        string encodedBattleString = Convert.ToBase64String(Encoding.UTF8.GetBytes(battleStateString));

        EndArenaRequestData data = new EndArenaRequestData(
            accountWallet.id,
            battleSession.id,
            playerIndex,
            encodedBattleString
        );
        request.data = data;

        APIHelper.EndArena(request, CheckAndEndArena);		
	}

    /// <summary>
    /// On success it stores the session, sets isVictory from result 1, and passes both teams' point
    /// records to the UI: the values from battle start and the results after it. Experience details
    /// are optional. Failure goes to MainMenu.
    /// </summary>
    public void CheckAndEndArena () {
        if(APIHelper.instance.endArenaResponse != null && APIHelper.instance.endArenaResponse.resultCode.Equals("0")) {
            EndArenaResponseData arenaResponseData = APIHelper.instance.endArenaResponse.data;
			
			BattleSessionObj resultBattleSession = arenaResponseData.battleSession;
			ArenaPointAuditObj offArenaResult = arenaResponseData.offTeamArenaResult;
			ArenaPointAuditObj defArenaResult = arenaResponseData.defTeamArenaResult;
			ArenaPointAuditMiniObj offArenaInit = resultBattleSession.offTeamArenaInit;
			ArenaPointAuditMiniObj defArenaInit = resultBattleSession.defTeamArenaInit;

            AxieSessionHelper.SetBattleSession(resultBattleSession);
            isVictory = (resultBattleSession.result == 1) ? true : false;

            List<AxpInfoObj> axpInfoList = null;
            if(APIHelper.instance.endArenaResponse.data != null && APIHelper.instance.endArenaResponse.data.axpInfo != null) {
                axpInfoList = APIHelper.instance.endArenaResponse.data.axpInfo;
            }

            uiController.PrepareEndArena(isVictory, offArenaInit, defArenaInit, offArenaResult, defArenaResult, axpInfoList);
            BattleEventHelper.EnqueueEvent(new BattleEndGameEvent());
            stopAPI = false;
            
        } else {
            BackToLogin();
        }
    }

    /// <summary>
    /// Same energy check and no-reward confirmation as AttemptRetryBattle, before the current
    /// battle is ended.
    /// </summary>
    public void AttemptEndAndRetry() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if(AxieSessionHelper.GetAvailableEnergy() > 0) {
            EndAndRetry();
        } else {
            confirmationController.GetConfirmation("Proceed with no Rewards?", EndAndRetry);
        }
    }

    /// <summary>
    /// Boss raid ends and returns to the lobby rather than starting again. Wild hunt ends and then
    /// retries the same stage. Other modes go straight to the lobby without a server call.
    /// </summary>
    public void EndAndRetry() {
        if(AxieSessionHelper.IsBossRaid()) {
            EndBossRaidLoadLobby();
        } else if(AxieSessionHelper.IsWildHunt()) {
            EndBattleRetryBattle();
        } else {
            LoadLobby();
        }
    }

    /// <summary>
    /// Leaves the battle early. Arena, boss raid, wild hunt and challenge dojo first report the
    /// battle to the server, and the spar modes load the lobby at once.
    /// </summary>
    public void EndAndLoadLobby() {
        if(AxieSessionHelper.IsArena()) {
            EndArenaLoadLobby();
        } else if(AxieSessionHelper.IsBossRaid()) {
            EndBossRaidLoadLobby();
        } else if(AxieSessionHelper.IsWildHunt()) {
            EndBattleLoadLobby();
        } else if(AxieSessionHelper.IsDojo()) {
            EndChallengeLoadLobby();
        } else {
            LoadLobby();
        }
    }

    public void EndArenaLoadLobby() {
		isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        // Leaving early always reports player1, index 0, as the loser.
        int playerIndex = 0; 

        EndArenaRequest request = new EndArenaRequest();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        battleStateHeader = battleState.ConvertToStateData();
        string battleStateString = JsonUtility.ToJson(battleStateHeader);
        string encodedBattleString = Convert.ToBase64String(Encoding.UTF8.GetBytes(battleStateString));

        EndArenaRequestData data = new EndArenaRequestData(
            accountWallet.id,
            battleSession.id,
            playerIndex,
            encodedBattleString
        );
        request.data = data;

        APIHelper.EndArena(request, CheckEndArenaAndLoadLobby);		
    }

    /// <summary>
    /// Only result code "0" continues to the lobby. Any other result goes to MainMenu.
    /// </summary>
    public void CheckEndArenaAndLoadLobby () {
        if(APIHelper.instance.endArenaResponse != null && APIHelper.instance.endArenaResponse.resultCode.Equals("0")) {
            LoadLobby();
        } else {
            BackToLogin();
        }
    }

    public void EndChallengeLoadLobby() {
		isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        int playerIndex = 0; 

        EndChallengeRequest request = new EndChallengeRequest();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        battleStateHeader = battleState.ConvertToStateData();
        string battleStateString = JsonUtility.ToJson(battleStateHeader);
        string encodedBattleString = Convert.ToBase64String(Encoding.UTF8.GetBytes(battleStateString));

        EndChallengeRequestData data = new EndChallengeRequestData(
            accountWallet.id,
            battleSession.id,
            playerIndex,
            encodedBattleString
        );
        request.data = data;

        APIHelper.EndChallenge(request, CheckEndChallengeAndLoadLobby);		
    }

    public void CheckEndChallengeAndLoadLobby () {
        if(APIHelper.instance.endChallengeResponse != null && APIHelper.instance.endChallengeResponse.resultCode.Equals("0")) {
            LoadLobby();
        } else {
            BackToLogin();
        }
    }

    /// <summary>
    /// Leaves a boss raid and reports the damage dealt with result 0. If the end already succeeded,
    /// it goes straight to the lobby. If an end request is already running, it returns, and that
    /// request's own callback decides what comes next.
    /// </summary>
    public void EndBossRaidLoadLobby() {
        isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);
        uiController.FinalizeBossDamageCounter();
        uiController.DisplayConnectingPanel();

        if (bossRaidEndCompleted) {
            LoadLobby();
            return;
        }

        if (bossRaidEndStarted) {
            return;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        string bossRaidId = ResolveBossRaidId();

        // Without an account id or a resolvable raid id the end cannot be reported, so the player
        // goes to MainMenu.
        if (accountWallet == null || string.IsNullOrEmpty(accountWallet.id) || string.IsNullOrEmpty(bossRaidId)) {
            BackToLogin();
            return;
        }

        BossRaidEndAttackRequest request = CreateBossRaidEndRequest(accountWallet, battleSession, bossRaidId, 0);
        bossRaidEndStarted = true;
        SubmitBossRaidEnd(request, CheckEndBossRaidAndLoadLobby);
    }

    /// <summary>
    /// On success it stores the raid and session data, clears the pending request and loads the
    /// lobby. On failure it schedules a retry while retries remain, and goes to MainMenu once they
    /// are used up.
    /// </summary>
    public void CheckEndBossRaidAndLoadLobby() {
        BossRaidEndAttackResponse responseWrapper = BossRaidApiProvider.Current.EndResponse;
        if (responseWrapper != null && responseWrapper.IsSuccess()) {
            bossRaidEndCompleted = true;
            ClearPendingBossRaidEnd();
            ApplyBossRaidEndResponse(responseWrapper.data);
            LoadLobby();
        } else if (!RetryPendingBossRaidEnd()) {
            BackToLogin();
        }
    }

    /// <summary>
    /// Reports a finished boss raid fight. The loser index (0 when player1 lost, 1 otherwise) is
    /// sent as the request's result value. It returns immediately if an end request was already
    /// built by any boss raid end path.
    /// </summary>
    public void EndBossRaidGame(PlayerState loser) {
        if (bossRaidEndStarted) {
            return;
        }
        uiController.FinalizeBossDamageCounter();
        isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        loserPlayer = loser;
        int playerIndex;
        if(loserPlayer.Equals(battleState.player1)) {
            playerIndex = 0;
        } else {
            playerIndex = 1;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        string bossRaidId = ResolveBossRaidId();
        if (accountWallet == null || string.IsNullOrEmpty(accountWallet.id) || string.IsNullOrEmpty(bossRaidId)) {
            BackToLogin();
            return;
        }

        BossRaidEndAttackRequest request = CreateBossRaidEndRequest(accountWallet, battleSession, bossRaidId, playerIndex);
        bossRaidEndStarted = true;
        SubmitBossRaidEnd(request, CheckAndEndBossRaidGame);
    }

    /// <summary>
    /// On success, victory is read from the battle session after the response has replaced it, so
    /// it reflects the server's result. A missing session counts as a loss.
    /// </summary>
    public void CheckAndEndBossRaidGame () {
        BossRaidEndAttackResponse responseWrapper = BossRaidApiProvider.Current.EndResponse;
        if(responseWrapper != null && responseWrapper.IsSuccess()) {
            bossRaidEndCompleted = true;
            ClearPendingBossRaidEnd();
            BossRaidData data = responseWrapper.data;
            ApplyBossRaidEndResponse(data);

            BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
            isVictory = battleSession != null && battleSession.result == 1;
            
            uiController.PrepareBossRaidEndGame(data);
            BattleEventHelper.EnqueueEvent(new BattleEndGameEvent());
            stopAPI = false;
        } else if (!RetryPendingBossRaidEnd()) {
            BackToLogin();
        }
    }

    /// <summary>
    /// Refreshes battleStateHeader, encodes it as Base64 of its UTF-8 JSON, and adds the damage
    /// from GetCurrentBossRaidDamage. A null session sends a null session id.
    /// </summary>
    private BossRaidEndAttackRequest CreateBossRaidEndRequest(AccountWalletObj accountWallet, BattleSessionObj battleSession, string bossRaidId, int result) {
        battleStateHeader = battleState.ConvertToStateData();
        string battleStateString = JsonUtility.ToJson(battleStateHeader);
        string encodedBattleString = Convert.ToBase64String(Encoding.UTF8.GetBytes(battleStateString));
        int damage = GetCurrentBossRaidDamage(battleState, AxieSessionHelper.GetBossRaidContext());

        return new BossRaidEndAttackRequest(
            accountWallet.id,
            bossRaidId,
            battleSession != null ? battleSession.id : null,
            result,
            damage,
            encodedBattleString
        );
    }

    /// <summary>
    /// Starts from player1's recorded effective damage, floored at 0. If the boss's starting health
    /// is known, from the battle state or else from the raid context's remaining HP, the damage
    /// becomes starting health minus the boss's current health, clamped to [0, start]. For example,
    /// start 10000 and current 6500 gives 3500, and current -200 gives 10000.
    /// </summary>
    public static int GetCurrentBossRaidDamage(BattleState state, BossRaidData raidContext) {
        int recordedDamage = state != null && state.player1 != null ? Mathf.Max(0, state.player1.bossRaidEffectiveDamage) : 0;
        if (state != null && state.player2 != null) {
            int startHp = state.bossRaidStartingHealth;
            if (startHp <= 0 && raidContext != null) {
                startHp = Mathf.Max(0, raidContext.GetRemainingHp());
            }
            if (startHp > 0) {
                recordedDamage = Mathf.Clamp(startHp - state.player2.currentHealth, 0, startHp);
            }
        }
        return recordedDamage;
    }

    /// <summary>
    /// Stores the returned raid data as the new context and replaces the battle session only when
    /// the response includes one. Null data changes nothing.
    /// </summary>
    private static void ApplyBossRaidEndResponse(BossRaidData data) {
        if (data == null) {
            return;
        }

        AxieSessionHelper.SetBossRaidContext(data);
        if (data.battleSession != null) {
            AxieSessionHelper.SetBattleSession(data.battleSession);
        }
    }

    /// <summary>
    /// The first call stores the request and callback and resets the retry count. Later calls keep
    /// the stored pair, so a retry resends the exact same request. Nothing is sent while a call is
    /// in flight. When the call completes, the in-flight flag is cleared before the stored callback
    /// runs, so the callback may call again to retry.
    /// </summary>
    private void SubmitBossRaidEnd(BossRaidEndAttackRequest request, UnityAction callback) {
        if (pendingBossRaidEndRequest == null) {
            pendingBossRaidEndRequest = request;
            pendingBossRaidEndCallback = callback;
            bossRaidEndRetryCount = 0;
        }

        if (bossRaidEndInFlight || pendingBossRaidEndRequest == null) {
            return;
        }

        bossRaidEndInFlight = true;
        BossRaidApiProvider.Current.End(pendingBossRaidEndRequest, delegate {
            bossRaidEndInFlight = false;
            if (pendingBossRaidEndCallback != null) {
                pendingBossRaidEndCallback();
            }
        });
    }

    /// <summary>
    /// Returns false, and clears the pending request, once nothing is pending or the limit is
    /// reached. Otherwise it counts one more retry and resends after a delay.
    /// </summary>
    private bool RetryPendingBossRaidEnd() {
        if (pendingBossRaidEndRequest == null || bossRaidEndRetryCount >= BossRaidEndRetryLimit) {
            ClearPendingBossRaidEnd();
            return false;
        }

        bossRaidEndRetryCount++;
        StartCoroutine(RetryPendingBossRaidEndAfterDelay());
        return true;
    }

    private IEnumerator RetryPendingBossRaidEndAfterDelay() {
        // The delay grows with the retry number, capped at 4 seconds: 1 s, then 2 s. Realtime
        // waiting is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(Mathf.Min(4f, bossRaidEndRetryCount));
        SubmitBossRaidEnd(pendingBossRaidEndRequest, pendingBossRaidEndCallback);
    }

    /// <summary>
    /// Resets all pending end state. bossRaidEndStarted and bossRaidEndCompleted are left as they
    /// are, so the end is not restarted.
    /// </summary>
    private void ClearPendingBossRaidEnd() {
        pendingBossRaidEndRequest = null;
        pendingBossRaidEndCallback = null;
        bossRaidEndRetryCount = 0;
        bossRaidEndInFlight = false;
    }

    /// <summary>
    /// Looks for the raid id in this order: the raid context's boss raid, the session's bossRaidID
    /// field, then its bossRaidId field. Returns null when none is set.
    /// </summary>
    private string ResolveBossRaidId() {
        BossRaidData raidContext = AxieSessionHelper.GetBossRaidContext();
        if (raidContext != null && raidContext.bossRaid != null && !string.IsNullOrEmpty(raidContext.bossRaid.id)) {
            return raidContext.bossRaid.id;
        }

        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        if (battleSession != null) {
            if (!string.IsNullOrEmpty(battleSession.bossRaidID)) {
                return battleSession.bossRaidID;
            }
            if (!string.IsNullOrEmpty(battleSession.bossRaidId)) {
                return battleSession.bossRaidId;
            }
        }

        return null;
    }

	/// <summary>
	/// Leaves a wild hunt early, reporting player1 as the loser. Wild hunt end requests send an
	/// empty battle-state string.
	/// </summary>
	public void EndBattleLoadLobby() {
		isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        int playerIndex = 0;    

        EndBattleRequest request = new EndBattleRequest();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();

        EndBattleRequestData data = new EndBattleRequestData(
            accountWallet.id,
            battleSession.id,
            playerIndex,
            ""
        );
        request.data = data;

        APIHelper.EndBattle(request, CheckEndBattleAndLoadLobby);		
	}

    public void CheckEndBattleAndLoadLobby () {
        if(APIHelper.instance.endBattleResponse != null && APIHelper.instance.endBattleResponse.resultCode.Equals("0")) {
            LoadLobby();
        } else {
            BackToLogin();
        }
    }

	/// <summary>
	/// Ends the wild hunt the same way as EndBattleLoadLobby, but the callback starts a new battle
	/// on the same stage instead of returning to the lobby.
	/// </summary>
	public void EndBattleRetryBattle() {
		isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        int playerIndex = 0;    

        EndBattleRequest request = new EndBattleRequest();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();

        EndBattleRequestData data = new EndBattleRequestData(
            accountWallet.id,
            battleSession.id,
            playerIndex,
            ""
        );
        request.data = data;

        APIHelper.EndBattle(request, CheckEndBattleAndRetryBattle);		
	}

    public void CheckEndBattleAndRetryBattle () {
        if(APIHelper.instance.endBattleResponse != null && APIHelper.instance.endBattleResponse.resultCode.Equals("0")) {
            RetryBattle();
        } else {
            BackToLogin();
        }
    }

	/// <summary>
	/// Boss raids are redirected to their own end path. Otherwise the wild hunt loser index is
	/// reported, 0 for player1 and 1 otherwise, with an empty battle-state string.
	/// </summary>
	public void EndGame (PlayerState loser) {
        if(AxieSessionHelper.IsBossRaid()) {
            EndBossRaidGame(loser);
            return;
        }

		isEnded = true;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

		uiController.DisplayConnectingPanel();

        loserPlayer = loser;
        int playerIndex;

        if(loserPlayer.Equals(battleState.player1)) {
            playerIndex = 0;
        } else {
            playerIndex = 1;
        }

        EndBattleRequest request = new EndBattleRequest();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();

        EndBattleRequestData data = new EndBattleRequestData(
            accountWallet.id,
            battleSession.id,
            playerIndex,
            ""
        );
        request.data = data;

        APIHelper.EndBattle(request, CheckAndEndGame);		
	}

    /// <summary>
    /// On success it updates the team axies' levels from the response, stores the session, and
    /// gives the UI the rewards, current stage, latest cleared stage and energy flag. Result 1
    /// means victory.
    /// </summary>
    public void CheckAndEndGame () {
        if(APIHelper.instance.endBattleResponse != null && APIHelper.instance.endBattleResponse.resultCode.Equals("0")) {
            EndBattleResponseData data = APIHelper.instance.endBattleResponse.data;
            BattleSessionObj resultBattleSession = data.battleSession;
            List<AxieExtDataObj> axieExtDataList = data.axieExtDataList;
            UpdateAxieExtData(axieExtDataList);
            AxieSessionHelper.SetBattleSession(resultBattleSession);
            AxieStage axieStage = AxieSessionHelper.GetAxieStage();
            int latestStage = AxieSessionHelper.GetAccountWallet().AccountStat.latestStageCleared;
            isVictory = (resultBattleSession.result == 1) ? true : false;            
            
            uiController.PrepareEndGame(isVictory, axieExtDataList, resultBattleSession.expReward, resultBattleSession.shardReward, axieStage.stageNo, latestStage, resultBattleSession.hasEnergy);
            BattleEventHelper.EnqueueEvent(new BattleEndGameEvent());
            stopAPI = false;
        } else {
            BackToLogin();
        }
    }

    /// <summary>
    /// For each default-team axie, the first entry with the same axie id supplies the new level and
    /// experience. A null or empty list changes nothing.
    /// </summary>
    public void UpdateAxieExtData(List<AxieExtDataObj> axieExtDataList) {
        if(axieExtDataList != null && axieExtDataList.Count > 0) {
            List<Axie> offAxieDatas = AxieSessionHelper.GetDefaultTeamAxies();
            foreach(Axie axie in offAxieDatas) {
                foreach(AxieExtDataObj axieExtDataObj in axieExtDataList) {
                    if(axie.id.Equals(axieExtDataObj.axieId)) {
                        axie.level = axieExtDataObj.level;
                        axie.exp = axieExtDataObj.exp;
                        break;    
                    }
                }
            }
        }
    }	

    /// <summary>
    /// Shows the result screen once the end event plays. Result 1 plays the victory sound and
    /// result 0 the defeat sound, and any other value plays neither. Boss raid shows its own
    /// screen. Otherwise the screen is chosen by battle type, and the auto-retry countdown starts
    /// only when retries are allowed, at least one is stored and premium is enabled.
    /// </summary>
    public void EndGame () {
        BattleType battleType = AxieSessionHelper.GetBattleType();
        BattleSessionObj resultBattleSession = AxieSessionHelper.GetBattleSession();
        uiController.HideConnectingPanel();

        // The BGM playlist is stopped first so the result sound is not mixed with battle music.
        if(MasterAudio.GrabPlaylist("BGM", false) != null) {
            MasterAudio.StopPlaylist("PlaylistController");
        }
        if(resultBattleSession.result == 1) {
            MasterAudio.PlaySoundAndForget("Victory");
        } else if(resultBattleSession.result == 0) {
            MasterAudio.PlaySoundAndForget("Defeat");
        }
        bool isVictory = (resultBattleSession.result == 1) ? true : false;        

        if(battleType == BattleType.BossRaid) {
            uiController.DisplayEndBossRaid();
        } else {
            AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
            bool isAllowedNormal = AxieSessionHelper.GetAvailableEnergy() > 0;
            bool isAllowedArena = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge) > 0;
            int autoRetryAmount = AxieSessionHelper.GetAutoRetry();
            bool isAllowedAutoRetry = autoRetryAmount > 0;
            bool isAllowedPremium = accountStat.autoBattlePremiumEnabled > 0;

            if(battleType == BattleType.ChallengeDojo) {
                uiController.DisplayEndChallengeSolo(isVictory);
            } else if(battleType == BattleType.SparDojo || battleType == BattleType.SparArena) {
                uiController.DisplayEndSpar();
            } else if(battleType == BattleType.Arena) {
                uiController.DisplayEndArena(isVictory, isAllowedArena, isAllowedPremium, isAllowedAutoRetry, autoRetryAmount);

                if(isAllowedArena && isAllowedAutoRetry && isAllowedPremium) {
                    ActivateAutoRetry();
                }
            } else {
                uiController.DisplayEndGame(isVictory, isAllowedNormal, isAllowedPremium, isAllowedAutoRetry, autoRetryAmount);

                if(isAllowedNormal && isAllowedAutoRetry && isAllowedPremium) {
                    ActivateAutoRetry();
                }
            }
        }
        
	}

    /// <summary>
    /// Expired when both parts are at or below zero. For example, 0 minutes 3 seconds is not yet
    /// expired, and 0 and -1 is.
    /// </summary>
    public void CheckBattleExpired() {
        if(remainingMinutes <= 0 && remainingSeconds <= 0) {
            EndExpiredGame();
        }
    }

    /// <summary>
    /// A timed-out battle freezes the board, sets the status to End so Update stops processing
    /// events, and shows the expiry screen without a server call. Boss raid instead reports its
    /// damage first.
    /// </summary>
    public void EndExpiredGame() {
        if(AxieSessionHelper.IsBossRaid()) {
            EndExpiredBossRaidGame();
            return;
        }

        isEnded = true;
        battleState.status = BattleStatus.End;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);

        uiController.DisplayExpiredEndGame();
    }

    /// <summary>
    /// Reports a timed-out boss raid with result 0 and the damage dealt. If the end already
    /// succeeded, the expiry screen is shown at once. If an end request is running, that request's
    /// callback stays in charge.
    /// </summary>
    private void EndExpiredBossRaidGame() {
        if (bossRaidEndCompleted) {
            uiController.HideConnectingPanel();
            uiController.DisplayExpiredEndGame();
            return;
        }

        if (bossRaidEndStarted) {
            return;
        }
        uiController.FinalizeBossDamageCounter();

        isEnded = true;
        battleState.status = BattleStatus.End;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);
        uiController.DisplayConnectingPanel();

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        BattleSessionObj battleSession = AxieSessionHelper.GetBattleSession();
        string bossRaidId = ResolveBossRaidId();
        if (accountWallet == null || string.IsNullOrEmpty(accountWallet.id) || string.IsNullOrEmpty(bossRaidId)) {
            BackToLogin();
            return;
        }

        BossRaidEndAttackRequest request = CreateBossRaidEndRequest(accountWallet, battleSession, bossRaidId, 0);
        bossRaidEndStarted = true;
        SubmitBossRaidEnd(request, CheckAndEndExpiredBossRaidGame);
    }

    /// <summary>
    /// On success it stores the returned raid data, hides the connecting panel and shows the expiry
    /// screen. Failure retries while retries remain, then goes to MainMenu.
    /// </summary>
    private void CheckAndEndExpiredBossRaidGame() {
        BossRaidEndAttackResponse responseWrapper = BossRaidApiProvider.Current.EndResponse;
        if (responseWrapper != null && responseWrapper.IsSuccess()) {
            bossRaidEndCompleted = true;
            ClearPendingBossRaidEnd();
            ApplyBossRaidEndResponse(responseWrapper.data);
            uiController.HideConnectingPanel();
            uiController.DisplayExpiredEndGame();
            stopAPI = false;
        } else if (!RetryPendingBossRaidEnd()) {
            BackToLogin();
        }
    }

    /// <summary>
    /// Starts another arena battle after a list-settings check. stopAPI blocks repeat presses until
    /// the new arena response arrives or the settings request fails.
    /// </summary>
    public void RetryArenaBattle() {
        if(!stopAPI) {
            isWaitAutoRetry = false;
            MasterAudio.PlaySoundAndForget("ButtonClick");

            stopAPI = true;

            postCallback = InitiateArenaCall;

            InitiateListSettingsAndCallback();
        }
    }

	public void InitiateListSettingsAndCallback () {
        APIHelper.ListSettings(CheckListSettingsAndCallback);
	}

	/// <summary>
	/// Stores the client settings, then runs postCallback only when the app version is at least the
	/// required minimum and maintenance is off. Application.version must parse as an integer. A
	/// PlayerPrefs value of 1 for BYPASS_MAINTENANCE ignores the maintenance flag. A failed
	/// settings response clears stopAPI and postCallback so the action can be tried again.
	/// </summary>
	public void CheckListSettingsAndCallback () {
		if(APIHelper.instance.listSettingsResponse != null && APIHelper.instance.listSettingsResponse.resultCode.Equals("0")) {
			AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);
			
			int clientMinVersion = AxieSessionHelper.GetClientMinVersion();
			int maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
			int clientVersion = Int32.Parse(Application.version);

			if(PlayerPrefs.HasKey("BYPASS_MAINTENANCE")) {
				if(PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1) {
					maintenanceFlag = 0;
				}
			} 
			
			if(clientVersion >= clientMinVersion) {
                if(maintenanceFlag == 1) {
                    BackToLogin();
                } else {
                    if(postCallback != null) {
                        postCallback.Invoke();
                        postCallback = null;
                    }                    
                }
			} else {
				BackToLogin();
			}

		} else {
			stopAPI = false;
			postCallback = null;
		}
	}

    /// <summary>
    /// Requests a new arena match for the current wallet. CheckAndLoadArenaBattle handles the
    /// reply.
    /// </summary>
    public void InitiateArenaCall() {
        AccountWalletObj accountData = AxieSessionHelper.GetAccountWallet();

        InitiateArenaRequest request = new InitiateArenaRequest();
        InitiateArenaRequestData data = new InitiateArenaRequestData(accountData.id);
        request.data = data;

        uiController.DisplayConnectingPanel();        
        APIHelper.InitiateArena(request, CheckAndLoadArenaBattle);
        
    }

    /// <summary>
    /// On success the session is switched to arena with the new session, both team profiles and the
    /// modes, and the Battle scene reloads. On failure the server message is shown and the player
    /// stays on the current screen.
    /// </summary>
    public void CheckAndLoadArenaBattle () {
        if(APIHelper.instance.initiateArenaResponse != null && APIHelper.instance.initiateArenaResponse.resultCode.Equals("0")) {
            AxieSessionHelper.SetArena();
            AxieSessionHelper.SetBattleSession(APIHelper.instance.initiateArenaResponse.data.battleSession);
            AxieSessionHelper.SetOffArenaProfile(APIHelper.instance.initiateArenaResponse.data.offTeamPlayer);
            AxieSessionHelper.SetDefArenaProfile(APIHelper.instance.initiateArenaResponse.data.defTeamPlayer);
            AxieSessionHelper.SetModes(APIHelper.instance.initiateArenaResponse.data.modes);
            stopAPI = false;
            LoadBattle();
        } else {
            uiController.HideConnectingPanel();
            uiController.DisplayErrorMessage(APIHelper.instance.initiateArenaResponse.resultMessage);            
        }
    }

    /// <summary>
    /// Only the first matching branch runs each frame. The order is: competition pre-show wait,
    /// competition end wait, auto-retry countdown, and finally normal battle processing. As a
    /// result, no battle events run while an auto-retry countdown is active.
    /// </summary>
    void Update () {
        if(waitingBeforeShow) {
            if(!battleTimer.running) {
                AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
                bool isAllowedNormal = AxieSessionHelper.GetAvailableEnergy() > 0;
                int autoRetryAmount = AxieSessionHelper.GetAutoRetry();
                bool isAllowedAutoRetry = autoRetryAmount > 0;
                bool isAllowedPremium = accountStat.autoBattlePremiumEnabled > 0;

                // Auto-retry starts here only when energy, stored retries and premium are all
                // available. The end panel is shown and the second timer started in either case.
                if(isAllowedNormal && isAllowedAutoRetry && isAllowedPremium) {
                    isWaitAutoRetry = true;
                    uiController.UpdateAutoRetrySlider(isVictory, autoRetryTimer, defaultRetryDuration);
                }
                
                uiController.DisplayEndGame(true, isAllowedNormal, isAllowedPremium, isAllowedAutoRetry, autoRetryAmount);
                waitingEndGame = true;
                waitingBeforeShow = false;
                battleTimer.StartTimer(delayEndGame);
            }
        } else if(waitingEndGame) {
            if(!battleTimer.running) {
                axieTransitionController.LoadScene("CompetitionSimulation");
                waitingEndGame = false;
            }
        } else if(isWaitAutoRetry) {
            autoRetryTimer += Time.unscaledDeltaTime;

            uiController.UpdateAutoRetrySlider(isVictory, autoRetryTimer, defaultRetryDuration);

            // When the countdown runs out, arena uses up one retry and requests a new arena match.
            // Other modes go to the next stage only after a victory with the AUTONEXT preference
            // set to 1, and otherwise replay the same stage.
            if(autoRetryTimer > defaultRetryDuration) {
                isWaitAutoRetry = false;
                if(AxieSessionHelper.IsArena()) {
                    ConsumeAutoRetry();
                    RetryArenaBattle();
                } else {
                    if(isVictory && PlayerPrefs.HasKey("AUTONEXT")) {
                        if(PlayerPrefs.GetInt("AUTONEXT") == 1) {
                            NextBattle();
                        } else {
                            RetryBattle();    
                        }
                    } else {
                        RetryBattle();
                    }       
                }
            }
        } else {
            if(battleState.status.Equals(BattleStatus.Started)) {
                // A Pending or Progressing event gets one step and the loop stops for this frame.
                // Only an event found Completed is removed, which returns true and lets the loop
                // handle the next head event in the same frame.
                if(eventQueue.Count > 0) {
                    bool stop = true;
                    do {
                        BattleEvent battleEvent = eventQueue.First.Value;
                        stop = ProcessEvent(battleEvent);
                    } while(stop && eventQueue.Count > 0);
                }

                // The countdown and expiry check run only while the battle has not ended.
                if(!isEnded) {
                    RefreshTimer();
                    CheckBattleExpired();
                }
            }
        }
    }

    /// <summary>
    /// Logs the queue length, then each event and its status from head to tail, without changing
    /// the queue.
    /// </summary>
    public void DebugEvents() {
        Debug.Log(eventQueue.Count);
        if(eventQueue.Count > 0) {
            bool hasNext = true;
            LinkedListNode<BattleEvent> node = eventQueue.First;
            BattleEvent battleEvent = node.Value;
            do {
                Debug.Log(battleEvent);
                Debug.Log(battleEvent.status);
                hasNext = node.Next != null;
                if(hasNext) {
                    node = node.Next;
                    battleEvent = node.Value;
                }
            } while(hasNext);
        }
    }

	/// <summary>
	/// Runs one step of the head event. An exception stops the battle for the rest of the scene:
	/// the queue is emptied, the timer and auto-retry are stopped, the board and both controllers
	/// are frozen, the failure is logged, and an error message is shown when its UI exists. Every
	/// later call returns false.
	/// </summary>
	private bool ProcessEvent(BattleEvent battleEvent) {
        if (eventProcessingFailed) {
            return false;
        }

        try {
            return ProcessEventCore(battleEvent);
        } catch (Exception exception) {
            eventProcessingFailed = true;
            isEnded = true;
            isWaitAutoRetry = false;
            eventQueue.Clear();

            if (battleTimer != null) {
                battleTimer.running = false;
            }

            if (battleState != null) {
                battleState.status = BattleStatus.End;
                battleState.isAnimating = false;
                if (battleState.board != null) {
                    battleState.board.isEnded = true;
                }
                if (battleState.player1 != null && battleState.player1.inputController != null) {
                    battleState.player1.inputController.SetActive(false);
                }
                if (battleState.player2 != null && battleState.player2.inputController != null) {
                    battleState.player2.inputController.SetActive(false);
                }
            }

            Debug.LogError("Battle event failed: " + (battleEvent != null ? battleEvent.GetType().Name : "null") + "\n" + exception, this);

            if (uiController != null && uiController.errorMessageText != null && uiController.errorMessagePanel != null) {
                uiController.DisplayErrorMessage("Battle could not continue. Please return to the lobby and try again.");
            }

            return false;
        }
	}

    /// <summary>
    /// A Pending event is started and a Progressing event is advanced. When either step reports it
    /// is done, EndEvent runs in the same call. A Completed event is logged to the battle state and
    /// removed from the queue, which is the only case that returns true.
    /// </summary>
    private bool ProcessEventCore(BattleEvent battleEvent) {
        if(battleEvent.status.Equals(BattleEventStatus.Pending)) {
            if(battleEvent.StartEvent(this)) {
                battleEvent.EndEvent(this);
            }
        } else if(battleEvent.status.Equals(BattleEventStatus.Progressing)) {
            if(battleEvent.ProgressEvent(this)) {
                battleEvent.EndEvent(this);    
            }
        } else if(battleEvent.status.Equals(BattleEventStatus.Completed)) {
            AddEventLog(battleEvent);
            
            eventQueue.RemoveFirst();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Events that produce no state log are not recorded in the turn log.
    /// </summary>
    private void AddEventLog(BattleEvent battleEvent) {
        EventStateLog stateLog = battleEvent.ConvertToEventStateLog();
        if (stateLog != null) {
            battleState.LogTurnEvent(stateLog);
        }
    }

    private bool BackupProcessEvent(BattleEvent battleEvent) {
        bool nextProcess = false;

        if(battleEvent.status.Equals(BattleEventStatus.Pending)) {
            if(battleEvent.StartEvent(this)) {
                nextProcess = true;
            }
        } else if(battleEvent.status.Equals(BattleEventStatus.Progressing)) {
            if(battleEvent.ProgressEvent(this)) {
                nextProcess = true;
            }
        }

        if(nextProcess) {
            battleEvent.EndEvent(this);
            eventQueue.RemoveFirst();
            return true;    
        }
        return false;
    }

    /// <summary>
    /// Adds an event at the tail of the queue. Once event processing has failed, new events are
    /// dropped.
    /// </summary>
    public void EnqueueEvent(BattleEvent battleEvent) {
        if (eventProcessingFailed) {
            return;
        }

        eventQueue.AddLast(battleEvent);
    }

    /// <summary>
    /// Puts an event at the head so it runs before everything already queued, including the head
    /// event that is still in progress. It is also dropped after a failure.
    /// </summary>
    public void EnqueueImmediateEvent(BattleEvent battleEvent) {
        if (eventProcessingFailed) {
            return;
        }

        eventQueue.AddFirst(battleEvent);
    }

}
