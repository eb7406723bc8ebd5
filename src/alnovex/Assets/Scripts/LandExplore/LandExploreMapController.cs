/*
 * Runs the map screen for one exploring session. It shows the panel, builds a grid of node
 * controllers and a loot list from the session's cached map, and sends camp, move and harvest
 * requests through APIHelper, whose callbacks read their result from APIHelper.instance. A move
 * saves the clicked node's status, drop type and coordinates in the pending-move fields and locks
 * every node. When the response arrives, the server's node changes are merged into the local map,
 * the result is sorted into trap, shrine, boss, chimera or loot, session counters are updated, and
 * one dialog line is picked by priority. Trap and shrine visits are kept in per-map key sets.
 * InitializeLandExploreMap must run before the other map methods, because they read exploreMap and
 * the controller collections it builds.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LandExploreMapController : MonoBehaviour
{
    /// <summary>
    /// Key under which lobbyController tracks the harvest request. HarvestExplore stops early when
    /// TryBeginInlineRequest refuses this key, and both branches of the harvest response end it.
    /// </summary>
    private const string ExploreHarvestRequestKey = "explore.harvest";
    /// <summary>
    /// Minimum health needed to attack a revealed boss. It is used to block that move, and also to
    /// offer camp when health is below it but max health reaches it.
    /// </summary>
    private const int BossChimeraRequiredHealth = 5;
    /// <summary>
    /// Dialog shown when the health check blocks a boss move. Its text repeats the number in
    /// BossChimeraRequiredHealth, so the two must change together.
    /// </summary>
    private const string BossChimeraHealthWarning = "I can only fight the boss with at least 5 Hearts!";

    public GameObject landExploreMapPanel;
    public AxieLobbyController lobbyController;
    public LandExploreController landExploreController;
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;

    public LandExploreNodeController exploringSessionNode;
    /// <summary>
    /// Indexed [x, y] by node position and sized xCount by yCount. It is null before the first
    /// InitializeMapNodeList and after RemoveAllNodes, and RefreshMap and LockMap iterate it
    /// without a null check.
    /// </summary>
    public LandExploreMapNodeController[,] landExploreMapNodeControllers;
    public List<LandExploreLootNodeController> landExploreLootNodeControllers;
    /// <summary>
    /// The grid container chosen by column count in InitializeMapNodeList.
    /// </summary>
    public GameObject contentRootRef;
    /// <summary>
    /// The session's cached map. The camp and move responses copy stats into this object instead of
    /// replacing it, so the object passed to each node controller in SetMapNode stays the one being
    /// updated.
    /// </summary>
    public ExploreMapObj exploreMap;

    public TextMeshProUGUI landNameText;
    public Image landImage;
    public Image landIconImage;

    public AxieMixerController axieMixer;

    public TextMeshProUGUI staminaText;
    public TextMeshProUGUI healthText;
    public TextMeshProUGUI exploredText;
    public TextMeshProUGUI dialogText;
    public TextMeshProUGUI campExploreGemCostText;
    public GameObject dialogRoot;
    /// <summary>
    /// Indexed by the map's column count, so it needs an entry at every xCount a map can have. Null
    /// entries are skipped when the containers are hidden.
    /// </summary>
    public List<GameObject> mapNodeContentRoot;
    public GameObject lootNodeContentRoot;
    public GameObject campButtonRoot;
    /// <summary>
    /// Set when the camp confirmation opens, and cleared in both branches of the camp response.
    /// </summary>
    private InlineBusyTarget pendingMapBusyTarget;
    public CanvasGroup harvestButtonCanvasGroup;
    public CanvasGroup campButtonCanvasGroup;
    public Animation campButtonAnimation;

    public GameObject mapNodePrefab;
    public GameObject lootNodePrefab;
    
    /// <summary>
    /// Sets stopRefreshing on the explore controller while the map is open. HideLandExploreMapPanel
    /// clears it, so every way of leaving the panel should go through that method.
    /// </summary>
    public void DisplayLandExploreMapPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(landExploreMapPanel);
        landExploreController.stopRefreshing = true;
    }

    public void CloseLandExploreMapPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HideLandExploreMapPanel();
    }

    /// <summary>
    /// Closes the panel first so stopRefreshing is cleared, then re-initializes the explore list
    /// with false.
    /// </summary>
    public void CloseLandExploreMapPanelAndRefreshLandExplore()
    {
        CloseLandExploreMapPanel();
        landExploreController.InitializeLandExplore(false);
    }

    /// <summary>
    /// Hides the panel without the click sound, which suits response handlers such as a successful
    /// harvest.
    /// </summary>
    public void HideLandExploreMapPanel()
    {
        LobbyUiTransitionUtility.Hide(landExploreMapPanel);
        landExploreController.stopRefreshing = false;
    }

    /// <summary>
    /// Must be called before anything else on a session. It stores the node, takes its cached map
    /// as exploreMap, and drops the trap and shrine keys of any earlier map. It then destroys the
    /// old node objects and rebuilds the images, grid, loot list, stats and axie in that order.
    /// </summary>
    public void InitializeLandExploreMap(LandExploreNodeController exploringSessionNode)
    {
        this.exploringSessionNode = exploringSessionNode;
        exploreMap = exploringSessionNode.sessionRef.exploreSession.cachedData;
        // Keys are "x:y" strings, so they would match tiles of a different map if they were not
        // cleared here.
        steppedTrapNodeKeys.Clear();
        visitedShrineNodeKeys.Clear();
        
        RemoveAllNodes();

        SetMapData();
        InitializeMapNodeList();
        InitializeLootNodeList();
        UpdateStats();
        InitializeAxie();
    }

    /// <summary>
    /// Destroys each node's GameObject and nulls both collections so a rebuild starts empty. It
    /// does nothing when neither collection exists.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (landExploreMapNodeControllers != null)
        {
            foreach (LandExploreMapNodeController landExploreMapNodeController in landExploreMapNodeControllers)
            {
                Destroy(landExploreMapNodeController.gameObject);
            }
            landExploreMapNodeControllers = null;
        }

        if (landExploreLootNodeControllers != null)
        {
            foreach (LandExploreLootNodeController landExploreLootNodeController in landExploreLootNodeControllers)
            {
                Destroy(landExploreLootNodeController.gameObject);
            }
            landExploreLootNodeControllers = null;
        }
    }

    /// <summary>
    /// Looks up the scout axie by the session's id and gives it to the mixer.
    /// IdleAnimationWithExplore is the one helper here that calls InitiateMix instead of
    /// PlayDefaultAnimation, which suits a newly assigned axie.
    /// </summary>
    public void InitializeAxie()
    {
        Axie axie = AxieSessionHelper.GetAxieById(exploringSessionNode.sessionRef.scoutAxieId);
        axieMixer.axie = axie;
        IdleAnimationWithExplore();
    }

    /// <summary>
    /// Sleep pose and dialog shown while the camp request is in flight. A successful camp response
    /// switches back to IdleAnimationWithExplore.
    /// </summary>
    public void CampExploreAnimation()
    {
        axieMixer.defaultAnimation = "activity/sleep";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "Zzz...";
    }

    public void MoveExploreAnimation()
    {
        axieMixer.defaultAnimation = "action/run";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(false);
    }

    /// <summary>
    /// Uses the mixer's own attackAnimation value as the default instead of a fixed animation name.
    /// </summary>
    public void AttackChimeraAnimation()
    {
        axieMixer.defaultAnimation = axieMixer.attackAnimation;
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "I can defeat it!";
    }

    /// <summary>
    /// Also called after a successful camp, so the mix is initiated again there.
    /// </summary>
    public void IdleAnimationWithExplore()
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.InitiateMix();
        dialogRoot.SetActive(true);
        dialogText.text = "Let's start exploring!";
    }

    public void IdleAnimationWithChimera()
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "Watch out!";
    }

    public void IdleAnimationWithKilledChimera()
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "That was easy!";
    }

    public void IdleAnimationWithTreasures()
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "Look what I found!";
    }

    public void IdleAnimationWithNoFinding()
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "Hmm.. nothing";
    }

    public void IdleAnimationOutOfHealth()
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "I'm hurt, let's harvest and leave.";
    }

    public void IdleAnimationOutOfStamina()
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = "I'm tired, let's harvest and leave.";
    }

    /// <summary>
    /// Shared by the messages that only need the normal idle pose with different text.
    /// </summary>
    private void IdleAnimationWithFeedback(string feedbackText)
    {
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.PlayDefaultAnimation();
        dialogRoot.SetActive(true);
        dialogText.text = feedbackText;
    }

    /// <summary>
    /// Unlike the idle helpers, it leaves defaultAnimation unchanged and plays the mixer's
    /// receive-damage reaction.
    /// </summary>
    public void IdleAnimationWithTrapDamage(int healthLost)
    {
        axieMixer.PlayReceiveDamage();
        dialogRoot.SetActive(true);
        dialogText.text = "Ouch, that hurts!";
    }

    /// <summary>
    /// Plays the mixer's gain reaction rather than setting a default animation.
    /// </summary>
    public void IdleAnimationWithShrineRecovery(int healthRecovered, int staminaRecovered)
    {
        axieMixer.PlayGain();
        dialogRoot.SetActive(true);
        dialogText.text = "That was a good rest, time to roll!";
    }

    public void IdleAnimationWithBossReveal()
    {
        IdleAnimationWithFeedback("YIKES! Should we run???");
    }

    public void IdleAnimationWithLockedArea()
    {
        IdleAnimationWithFeedback("This area is locked.");
    }

    /// <summary>
    /// unlockedArea comes from gotNewlyExploredNode in the move response and adds the path-open
    /// wording.
    /// </summary>
    public void IdleAnimationWithBossDefeat(bool unlockedArea)
    {
        IdleAnimationWithFeedback(unlockedArea ? "Boss Chimera defeated! The path is open." : "Boss Chimera defeated!");
    }

    public void IdleAnimationWithUnlock()
    {
        IdleAnimationWithFeedback("The path is open!");
    }

    /// <summary>
    /// For example, unlockedArea true gives "Boss defeated! Path unlocked." and false gives "Boss
    /// defeated!".
    /// </summary>
    public void IdleAnimationWithBossChestReward(ExploreMapNodeObj rewardNode, bool unlockedArea)
    {
        string areaSuffix = unlockedArea ? " Path unlocked." : "";
        IdleAnimationWithFeedback($"Boss defeated!{areaSuffix}");
    }

    /// <summary>
    /// Reads the land base by the session's land key. Both images are hidden first, so when there
    /// is no icon URL the icon stays hidden. The main image is re-shown by SetLandImage whatever
    /// sprite the load returns.
    /// </summary>
    public void SetMapData()
    {
        LandBaseObj landBase = AxieDatabaseHelper.GetLandBaseByKey(exploringSessionNode.sessionRef.exploreSession.landKey);

        landNameText.text = landBase.name;
        landImage.gameObject.SetActive(false);
        landIconImage.gameObject.SetActive(false);
        
        SetLandImage(ResourceHelper.LoadLandSprite(landBase.imageUrl));
        // A null or empty icon URL skips loading, so the icon stays hidden.
        if (landBase.iconUrl != null && landBase.iconUrl != "")
        {
            SetLandIconImage(ResourceHelper.LoadLandIconsSprite(landBase.iconUrl));
        }
    }

    public void SetLandImage(Sprite sprite)
    {
        landImage.sprite = sprite;
        landImage.gameObject.SetActive(true);
    }

    public void SetLandIconImage(Sprite sprite)
    {
        landIconImage.sprite = sprite;
        landIconImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds one controller per tile. Every grid container is hidden, the one matching the column
    /// count is picked and filled, and then it is shown. Each node is read from GetNodeMap at [x,
    /// y] and stored at its own xPos and yPos, so these are expected to agree.
    /// </summary>
    public void InitializeMapNodeList()
    {
        ExploreMapNodeObj[,] exploreMapNodeList = exploreMap.GetNodeMap();
        landExploreMapNodeControllers = new LandExploreMapNodeController[exploreMap.xCount, exploreMap.yCount];

        foreach (GameObject mapNodeContent in mapNodeContentRoot)
        {
            if (mapNodeContent != null)
            {
                mapNodeContent.SetActive(false);
            }
        }

        // For example, a map with xCount 4 uses mapNodeContentRoot[4], so the list needs at least
        // xCount + 1 entries.
        contentRootRef = mapNodeContentRoot[exploreMap.xCount];

        // Rows are the outer loop, so tiles are instantiated row by row with x changing fastest.
        // Each one is parented as the container's last child.
        for (int y = 0; y < exploreMap.yCount; y++)
        {
            for (int x = 0; x < exploreMap.xCount; x++)
            {
                ExploreMapNodeObj node = exploreMapNodeList[x, y];
                GameObject nodeObject = Instantiate(mapNodePrefab, contentRootRef.transform.position, contentRootRef.transform.rotation, contentRootRef.transform);
                LandExploreMapNodeController controller = nodeObject.GetComponent<LandExploreMapNodeController>();
                controller.SetMapNode(this, node, exploreMap);
                landExploreMapNodeControllers[node.xPos, node.yPos] = controller;
            }
        }

        // Shown only after all tiles are parented, so a partly filled grid never appears.
        contentRootRef.SetActive(true);
    }

    /// <summary>
    /// Creates one loot controller per saved loot entry. The list is created fresh here because
    /// AddLoot appends to it later.
    /// </summary>
    public void InitializeLootNodeList()
    {
        List<ExploreLootObj> lootDataList = exploreMap.lootData;
        landExploreLootNodeControllers = new List<LandExploreLootNodeController>();

        for (int i = 0; i < lootDataList.Count; i++)
        {
            ExploreLootObj lootData = lootDataList[i];
            AddNewLootNode(lootData);
        }
    }

    /// <summary>
    /// Used both at init and by AddLoot. The controller receives the ExploreLootObj itself, and
    /// AddLoot later matches loot by that object's itemName.
    /// </summary>
    public void AddNewLootNode(ExploreLootObj exploreLootNode)
    {
        GameObject nodeObject = Instantiate(lootNodePrefab, lootNodeContentRoot.transform.position, lootNodeContentRoot.transform.rotation, lootNodeContentRoot.transform);
        LandExploreLootNodeController controller = nodeObject.GetComponent<LandExploreLootNodeController>();
        controller.SetLoot(this, exploreLootNode);
        landExploreLootNodeControllers.Add(controller);
    }

    /// <summary>
    /// Puts the camp button into its busy state and asks for confirmation with the current gem
    /// cost. CampExplore runs only when the player confirms, and cancel has no callback.
    /// </summary>
    public void AttemptCampExplore()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        pendingMapBusyTarget = LobbyBusyButtonUtility.Prepare(campButtonCanvasGroup);
        confirmationController.GetConfirmation("Spend " + AxieFormulaHelper.GetCampExploreGemCost().ToString() + " Rainbow Gems to recover?", CampExplore, null);
    }

    /// <summary>
    /// Sends the camp request with the wallet id and session id. The sleep pose is played and the
    /// camp button hidden before the response arrives. RefreshCampButton, called through
    /// UpdateStats, shows the button again if the conditions still hold.
    /// </summary>
    public void CampExplore()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
       
        GenericExploreRequest campExploreRequest = new GenericExploreRequest();
        GenericExploreRequestData campExploreRequestData = new GenericExploreRequestData(AxieSessionHelper.GetAccountWallet().id, exploringSessionNode.sessionRef.exploreSession.id);
        campExploreRequest.data = campExploreRequestData;
        
        CampExploreAnimation();
        campButtonRoot.SetActive(false);
        APIHelper.CampExplore(campExploreRequest, CheckCampExploreResponse);
    }

    /// <summary>
    /// On resultCode "0", the session on the node is replaced, but only stamina and health are
    /// copied into exploreMap, so node states stay as they are. The gem cost is then recorded,
    /// header and quests refreshed, and stats and nodes redrawn. Any other code, or a null
    /// response, shows an error panel, with a fallback message when there is no response.
    /// </summary>
    public void CheckCampExploreResponse()
    {
        if (APIHelper.instance.campExploreResponse != null && APIHelper.instance.campExploreResponse.resultCode.Equals("0"))
        {
            ExploreSessionObj exploreSessionRef = APIHelper.instance.campExploreResponse.data;
            exploringSessionNode.sessionRef.exploreSession = exploreSessionRef;
            ExploreMapObj refUpdatedMap = exploreSessionRef.cachedData;
            // Copies fields instead of swapping exploreMap, so the map object given to the grid
            // controllers stays the live one.
            exploreMap.stamina = refUpdatedMap.stamina;
            exploreMap.health = refUpdatedMap.health;
            // The amount spent is read again from the formula helper, not from the response.
            AxieSessionHelper.UpdateGemSpent(AxieFormulaHelper.GetCampExploreGemCost());
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests);
            UpdateStats();
            RefreshMap();
            IdleAnimationWithExplore();
            pendingMapBusyTarget = null;
        }
        else
        {
            pendingMapBusyTarget = null;
            string feedbackMessage = APIHelper.instance.campExploreResponse != null ? APIHelper.instance.campExploreResponse.resultMessage : "Something went wrong.";
            lobbyController.DisplayErrorPanel(feedbackMessage, false);
        }
    }

    /// <summary>
    /// Handles a tile click. The guards run in order: a missing controller or node shows the locked
    /// dialog; an explored trap or shrine is ignored silently; a locked tile shows the locked
    /// dialog; a revealed boss with too little health shows the warning. Only after all of them
    /// does it save the pending move, animate, lock the grid and send the request.
    /// </summary>
    public void MoveExplore(LandExploreMapNodeController landExploreMapNodeController)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (landExploreMapNodeController == null)
        {
            IdleAnimationWithLockedArea();
            return;
        }

        ExploreMapNodeObj mapNode = landExploreMapNodeController.mapNodeRef;
        if (mapNode == null)
        {
            IdleAnimationWithLockedArea();
            return;
        }

        // A trap or shrine that is explored, or a node already rewritten by MarkTrapStepped or
        // MarkShrineVisited, can't be entered again, and no dialog is shown.
        if (mapNode.IsExplored() && (mapNode.IsTrap() || mapNode.IsShrine() || IsVisitedTrapPayload(mapNode) || IsVisitedShrinePayload(mapNode)))
        {
            return;
        }

        if (IsLockedMove(landExploreMapNodeController))
        {
            IdleAnimationWithLockedArea();
            return;
        }

        // Health for the boss check is read from the controller's map, or from exploreMap when the
        // controller has none.
        ExploreMapObj localMapObj = landExploreMapNodeController.mapRef != null ? landExploreMapNodeController.mapRef : exploreMap;
        if (IsBossFightBlockedByHealth(mapNode, localMapObj))
        {
            IdleAnimationWithFeedback(BossChimeraHealthWarning);
            return;
        }

        // Snapshot of the clicked node before the request. The server overwrites the node's status
        // and drop type, so the response handler compares against these. Both response branches
        // reset them with ClearPendingMove.
        pendingMoveStatus = mapNode.status;
        pendingMoveDropType = mapNode.dropType;
        pendingMoveX = mapNode.xPos;
        pendingMoveY = mapNode.yPos;

        // A chimera or boss that is already revealed means the click is an attack, so the attack
        // pose plays. Anything unexplored plays the run.
        if (mapNode != null && (mapNode.IsChimera() || mapNode.IsBoss()) && !mapNode.IsUnexplored())
        {
            AttackChimeraAnimation();
        }
        else
        {
            MoveExploreAnimation();
        }

        // Every tile is locked until the response arrives. Both response branches call RefreshMap
        // afterwards.
        LockMap();

        MoveExploreRequest moveExploreRequest = new MoveExploreRequest();
        MoveExploreRequestData moveExploreRequestData = new MoveExploreRequestData(AxieSessionHelper.GetAccountWallet().id, exploringSessionNode.sessionRef.exploreSession.id, mapNode.xPos, mapNode.yPos);
        moveExploreRequest.data = moveExploreRequestData;

        APIHelper.MoveExplore(moveExploreRequest, CheckMoveExploreResponse);
    }

    /// <summary>
    /// Returns true when the move isn't allowed. Missing references count as locked. A blocked tile
    /// is allowed only if it holds a chimera or boss to fight, and any other revealed tile is
    /// allowed. An unexplored tile is allowed on the first turn if it is a side node. Otherwise it
    /// needs an explored neighbour and no blocked neighbour, so an unexplored tile next to an
    /// explored tile and a blocked chimera stays locked.
    /// </summary>
    private bool IsLockedMove(LandExploreMapNodeController landExploreMapNodeController)
    {
        if (landExploreMapNodeController == null || landExploreMapNodeController.mapNodeRef == null || landExploreMapNodeController.mapRef == null)
        {
            return true;
        }

        ExploreMapNodeObj mapNode = landExploreMapNodeController.mapNodeRef;
        ExploreMapObj localMapObj = landExploreMapNodeController.mapRef;

        if (mapNode.IsBlocked())
        {
            return !CanResolveBlockedSpecial(mapNode);
        }

        if (!mapNode.IsUnexplored())
        {
            return false;
        }

        if (localMapObj.IsFirstTurn() && localMapObj.IsSideNode(mapNode))
        {
            return false;
        }

        return !localMapObj.HasExploredNeighbourNode(mapNode) || localMapObj.HasBlockedNeighbourNode(mapNode);
    }

    /// <summary>
    /// Blocked tiles that can still be clicked because they hold something to fight.
    /// </summary>
    private bool CanResolveBlockedSpecial(ExploreMapNodeObj mapNode)
    {
        return mapNode != null && (mapNode.IsChimera() || mapNode.IsBoss());
    }

    /// <summary>
    /// True only for a revealed boss when health is below the threshold. Health 4 blocks the move
    /// and 5 lets it through; an unexplored boss is never checked.
    /// </summary>
    private bool IsBossFightBlockedByHealth(ExploreMapNodeObj mapNode, ExploreMapObj exploreMapObj)
    {
        return mapNode != null && exploreMapObj != null && mapNode.IsBoss() && !mapNode.IsUnexplored() && exploreMapObj.health < BossChimeraRequiredHealth;
    }

    /// <summary>
    /// Applies a move response. On success it stores the new session, copies turn, stamina and
    /// health into exploreMap, and merges each returned node into the local grid. While merging it
    /// sets one flag per kind of event, then reports usage to the session and picks a single dialog
    /// line. Finally it refreshes stats, tiles and the harvest button and clears the pending move.
    /// </summary>
    public void CheckMoveExploreResponse()
    {
        //response check success: shows server data
        if (APIHelper.instance.moveExploreResponse != null && APIHelper.instance.moveExploreResponse.resultCode.Equals("0"))
        {
            MoveExploreResponseData responseData = APIHelper.instance.moveExploreResponse.data;

            //store exploreSession data on exploringSessionNode sessionRef, stats will be updated inside cachedData within exploreSession
            ExploreSessionObj refUpdatedExploreSession = responseData.exploreSession;
            ExploreMapObj refUpdatedMap = refUpdatedExploreSession.cachedData;

            if (exploringSessionNode != null && exploringSessionNode.sessionRef != null)
            {
                exploringSessionNode.sessionRef.exploreSession = refUpdatedExploreSession;
            }

            // Values from before the merge. They give damage, recovery and usage below, and the
            // blocked count shows whether a path opened.
            int previousStamina = exploreMap.stamina;
            int previousHealth = exploreMap.health;
            int previousBlockedNodeCount = GetBlockedNodeCount();

            // Copied into the existing map object, for the same reason as in the camp response.
            exploreMap.turn = refUpdatedMap.turn;
            exploreMap.stamina = refUpdatedMap.stamina;
            exploreMap.health = refUpdatedMap.health;

            List<ExploreMapNodeObj> refUpdatedExploreMapObjList = responseData.nodesExplored;
            // A null list is treated as empty: stats still apply, and the dialog falls through to
            // the stat-based or nothing-found lines.
            refUpdatedExploreMapObjList = refUpdatedExploreMapObjList ?? new List<ExploreMapNodeObj>();
            ExploreMapNodeObj[,] exploreMapNodeList = exploreMap.GetNodeMap();
            bool hasBattle = false;
            bool hasKilledChimera = false;
            bool hasNewLoot = false;
            bool hasTrapDamage = false;
            bool hasShrineRecovery = false;
            bool hasBossReveal = false;
            bool hasBossDefeat = false;
            bool hasBossChestReward = false;
            bool gotNewlyExploredNode = false;
            ExploreMapNodeObj refBossChestRewardNode = null;
            int exploredNodeDelta = 0;
            // For example, health going from 7 to 5 gives healthDamage 2 and healthRecovered 0,
            // and stamina going from 3 to 8 gives staminaRecovered 5.
            int healthDamage = Mathf.Max(0, previousHealth - exploreMap.health);
            int healthRecovered = Mathf.Max(0, exploreMap.health - previousHealth);
            int staminaRecovered = Mathf.Max(0, exploreMap.stamina - previousStamina);

            foreach (ExploreMapNodeObj refUpdatedExploredMapNode in refUpdatedExploreMapObjList)
            {
                //MULTIPLE moves at the same time: refer to server data only, and update map node
                ExploreMapNodeObj localMapNode = exploreMapNodeList[refUpdatedExploredMapNode.xPos, refUpdatedExploredMapNode.yPos];
                // States captured before the server values overwrite the node, so each change can
                // be detected.
                bool wasUnexplored = localMapNode.IsUnexplored();
                bool wasBlocked = localMapNode.IsBlocked();
                bool wasTrap = localMapNode.IsTrap();
                bool wasShrine = localMapNode.IsShrine();
                bool wasPendingMoveNode = IsPendingMoveNode(localMapNode);

                //update local map node based on refreshed map node
                localMapNode.status = refUpdatedExploredMapNode.status;
                localMapNode.dropType = refUpdatedExploredMapNode.dropType;
                localMapNode.itemName = refUpdatedExploredMapNode.itemName;
                localMapNode.itemQuantity = refUpdatedExploredMapNode.itemQuantity;
                // Only the clicked tile is normalized; other returned tiles keep the server's
                // values.
                if (wasPendingMoveNode)
                {
                    NormalizeClickedSpecialResult(localMapNode);
                }

                // Counts tiles this move revealed, reported to the session as tiles explored.
                if (wasUnexplored && !localMapNode.IsUnexplored())
                {
                    exploredNodeDelta += 1;
                }

                // A blocked tile that is no longer blocked means a path opened.
                if (wasBlocked && !localMapNode.IsBlocked())
                {
                    gotNewlyExploredNode = true;
                }

                // A trap is recognized in any of its forms: still a trap, a visited payload, a
                // trap before the merge, or a clicked drop type of "Trap". It counts only for the
                // clicked tile and only when health actually dropped, and then the tile is
                // rewritten as broken.
                bool visitedTrap = localMapNode.IsTrap() || IsVisitedTrapPayload(localMapNode) || wasTrap || IsPendingDropType("Trap");
                if (wasPendingMoveNode && visitedTrap && healthDamage > 0)
                {
                    hasTrapDamage = true;
                    MarkTrapStepped(localMapNode);
                }

                // A shrine is matched the same way, but it counts when the pending status was
                // resolved, without needing a stat change.
                bool visitedShrine = localMapNode.IsShrine() || IsVisitedShrinePayload(localMapNode) || wasShrine || IsPendingDropType("Shrine");
                if (wasPendingMoveNode && visitedShrine && IsPendingResolveStatus())
                {
                    hasShrineRecovery = true;
                    MarkShrineVisited(localMapNode);
                }

                // The boss was hidden before this response and is revealed now.
                if (wasUnexplored && localMapNode.IsBoss() && !localMapNode.IsUnexplored())
                {
                    hasBossReveal = true;
                }

                // The clicked tile was a boss drop type with a resolved status and is now
                // explored.
                if (wasPendingMoveNode && IsPendingResolveStatus() && IsPendingBossDropType() && localMapNode.IsExplored())
                {
                    hasBossDefeat = true;
                }

                //display battle/notification response message
                if (localMapNode.IsChimera() && (localMapNode.IsBlocked() || (wasUnexplored && localMapNode.IsExplored())))
                {
                    hasBattle = true;
                }
                else if (localMapNode.IsItemDrop())
                {
                    hasNewLoot = true;
                    AddLoot(localMapNode);

                    if (wasPendingMoveNode && IsPendingResolveStatus() && IsPendingDropType("Chimera") && !string.IsNullOrEmpty(localMapNode.itemName) && localMapNode.itemName.Equals("AXP"))
                    {
                        hasKilledChimera = true;
                    }

                    if (wasPendingMoveNode && IsPendingResolveStatus() && IsPendingBossDropType())
                    {
                        hasBossChestReward = true;
                        refBossChestRewardNode = localMapNode;
                    }
                }
            }

            // A recount over the whole grid also catches tiles that unblocked without being in the
            // returned list.
            if (GetBlockedNodeCount() < previousBlockedNodeCount)
            {
                gotNewlyExploredNode = true;
            }

            // Points the new session's cachedData back at the local map, so the session and the
            // screen share one object.
            if (refUpdatedExploreSession != null)
            {
                refUpdatedExploreSession.cachedData = exploreMap;
            }

            // Measured against the server map and reported only when positive, for example stamina
            // 5 to 4 reports 1 stamina used.
            int staminaUsed = Mathf.Max(0, previousStamina - refUpdatedMap.stamina);
            int healthUsed = Mathf.Max(0, previousHealth - refUpdatedMap.health);

            if (staminaUsed > 0)
            {
                AxieSessionHelper.UpdateStaminaUsed(staminaUsed);
            }

            if (healthUsed > 0)
            {
                AxieSessionHelper.UpdateHeartUsed(healthUsed);
            }

            if (exploredNodeDelta > 0)
            {
                AxieSessionHelper.UpdateTilesExplored(exploredNodeDelta);
            }

            if (staminaUsed > 0 || healthUsed > 0 || exploredNodeDelta > 0)
            {
                lobbyController.RefreshUi(LobbyUiScope.Quests);
            }

            // Only one line is shown per response, in this priority order. For example, a move
            // that reveals a boss and drops health to 0 shows the boss reveal line, not the
            // out-of-health one.
            if (hasTrapDamage)
            {
                IdleAnimationWithTrapDamage(healthDamage);
            }
            else if (hasShrineRecovery)
            {
                IdleAnimationWithShrineRecovery(healthRecovered, staminaRecovered);
            }
            else if (hasBossChestReward)
            {
                IdleAnimationWithBossChestReward(refBossChestRewardNode, gotNewlyExploredNode);
            }
            else if (hasBossDefeat)
            {
                IdleAnimationWithBossDefeat(gotNewlyExploredNode);
            }
            else if (hasBossReveal)
            {
                IdleAnimationWithBossReveal();
            }
            else if (gotNewlyExploredNode)
            {
                IdleAnimationWithUnlock();
            }
            else if (exploreMap.health <= 0)
            {
                IdleAnimationOutOfHealth();
            }
            else if (exploreMap.stamina <= 0)
            {
                IdleAnimationOutOfStamina();
            }
            else if (hasBattle)
            {
                IdleAnimationWithChimera();
            }
            else if (hasKilledChimera)
            {
                IdleAnimationWithKilledChimera();
            }
            else if (hasNewLoot)
            {
                IdleAnimationWithTreasures();
            }
            else
            {
                IdleAnimationWithNoFinding();
            }

            UpdateStats();
            RefreshMap();
            RefreshHarvestButton(); //harvest button: enable after first turn
            ClearPendingMove();
        }
        //response check fail
        else
        {
            // On failure the pending move is cleared and RefreshMap runs, so the grid locked by
            // MoveExplore is refreshed before the error shows.
            string feedbackMessage = APIHelper.instance.moveExploreResponse != null ? APIHelper.instance.moveExploreResponse.resultMessage : "Something went wrong.";
            ClearPendingMove();
            RefreshMap();
            lobbyController.DisplayErrorPanel(feedbackMessage, false);
        }
    }

    /// <summary>
    /// A trap counts as stepped if this session recorded its key, for example "3:2", or if the node
    /// already carries a visited-trap payload.
    /// </summary>
    public bool IsTrapStepped(ExploreMapNodeObj mapNode)
    {
        return mapNode != null && (steppedTrapNodeKeys.Contains(GetMapNodeKey(mapNode)) || IsVisitedTrapPayload(mapNode));
    }

    /// <summary>
    /// A shrine counts as visited if it is an explored shrine, if its key was recorded, or if the
    /// node carries the visited-shrine payload.
    /// </summary>
    public bool IsShrineVisited(ExploreMapNodeObj mapNode)
    {
        if (mapNode == null)
        {
            return false;
        }

        return (mapNode.IsExplored() && mapNode.IsShrine()) ||
            visitedShrineNodeKeys.Contains(GetMapNodeKey(mapNode)) ||
            IsVisitedShrinePayload(mapNode);
    }

    /// <summary>
    /// Rewrites the node to the "TrapBroken" drop type, which IsVisitedTrapPayload recognizes, so
    /// MoveExplore ignores later clicks even without the key set.
    /// </summary>
    private void MarkTrapStepped(ExploreMapNodeObj mapNode)
    {
        if (mapNode == null)
        {
            return;
        }

        steppedTrapNodeKeys.Add(GetMapNodeKey(mapNode));
        mapNode.dropType = "TrapBroken";
        mapNode.itemName = "";
    }

    /// <summary>
    /// Rewrites the node as explored with drop type "None" and item "Shrine", the payload
    /// IsVisitedShrinePayload and the MoveExplore guard recognize.
    /// </summary>
    private void MarkShrineVisited(ExploreMapNodeObj mapNode)
    {
        if (mapNode == null)
        {
            return;
        }

        visitedShrineNodeKeys.Add(GetMapNodeKey(mapNode));
        mapNode.status = ExploreMapNodeObj.NODE_EXPLORED;
        mapNode.dropType = "None";
        mapNode.itemName = "Shrine";
    }

    /// <summary>
    /// Builds "x:y" keys, for example "3:2" for the tile at x 3, y 2; each tile in one grid gets a
    /// distinct key.
    /// </summary>
    private string GetMapNodeKey(ExploreMapNodeObj mapNode)
    {
        return mapNode.xPos + ":" + mapNode.yPos;
    }

    private bool IsVisitedTrapPayload(ExploreMapNodeObj mapNode)
    {
        return mapNode != null && (mapNode.IsTrapBroken() || (mapNode.HasDropType("None") && HasItemName(mapNode, "Trap")));
    }

    private bool IsVisitedShrinePayload(ExploreMapNodeObj mapNode)
    {
        return mapNode != null && (mapNode.HasDropType("None") && HasItemName(mapNode, "Shrine"));
    }

    private bool HasItemName(ExploreMapNodeObj mapNode, string itemName)
    {
        return mapNode != null && !string.IsNullOrEmpty(mapNode.itemName) && mapNode.itemName.Equals(itemName);
    }

    private bool IsPendingMoveNode(ExploreMapNodeObj mapNode)
    {
        return mapNode != null && mapNode.xPos == pendingMoveX && mapNode.yPos == pendingMoveY;
    }

    /// <summary>
    /// Compares normalized drop types. When a boss is expected, any of the three boss spellings
    /// matches, so a pending "Boss_Chimera" ("bosschimera") satisfies an expected "Boss" ("boss").
    /// </summary>
    private bool IsPendingDropType(string dropType)
    {
        string pendingType = NormalizeDropType(pendingMoveDropType);
        string expectedType = NormalizeDropType(dropType);

        if (IsBossDropType(expectedType))
        {
            return IsBossDropType(pendingType);
        }

        return pendingType.Equals(expectedType);
    }

    private bool IsPendingBossDropType()
    {
        return IsBossDropType(NormalizeDropType(pendingMoveDropType));
    }

    /// <summary>
    /// Accepts three boss drop types, already stripped of separators and lower-cased.
    /// </summary>
    private bool IsBossDropType(string normalizedDropType)
    {
        return normalizedDropType.Equals("boss") || normalizedDropType.Equals("bosschimera") || normalizedDropType.Equals("bossthornberry");
    }

    /// <summary>
    /// A clicked tile that was explored, blocked or pending counts as resolved. Any other status,
    /// including -1 after ClearPendingMove, does not.
    /// </summary>
    private bool IsPendingResolveStatus()
    {
        return pendingMoveStatus == ExploreMapNodeObj.NODE_EXPLORED || pendingMoveStatus == ExploreMapNodeObj.NODE_BLOCKED || pendingMoveStatus == ExploreMapNodeObj.NODE_PENDING;
    }

    /// <summary>
    /// Runs only on the clicked tile once it is explored and its pending status was resolved. A
    /// chimera is turned into an AXP item with axpPerChimera as quantity so the loot branch
    /// collects it. A boss with an item name becomes an item drop.
    /// </summary>
    private void NormalizeClickedSpecialResult(ExploreMapNodeObj mapNode)
    {
        if (mapNode == null || !mapNode.IsExplored())
        {
            return;
        }

        if (!IsPendingResolveStatus())
        {
            return;
        }

        if (IsPendingDropType("Chimera") && mapNode.IsChimera())
        {
            mapNode.dropType = "Item";
            mapNode.itemName = "AXP";
            mapNode.itemQuantity = landExploreController.axpPerChimera;
        }
        else if (IsPendingBossDropType() && mapNode.IsBoss() && !string.IsNullOrEmpty(mapNode.itemName))
        {
            mapNode.dropType = "Item";
        }
    }

    /// <summary>
    /// Counts blocked tiles across the whole grid, skipping null entries.
    /// </summary>
    private int GetBlockedNodeCount()
    {
        int count = 0;
        ExploreMapNodeObj[,] exploreMapNodeList = exploreMap.GetNodeMap();

        foreach (ExploreMapNodeObj mapNode in exploreMapNodeList)
        {
            if (mapNode != null && mapNode.IsBlocked())
            {
                count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// Grid positions are array indices and never negative, so -1 coordinates match no tile.
    /// </summary>
    private void ClearPendingMove()
    {
        pendingMoveStatus = -1;
        pendingMoveDropType = "";
        pendingMoveX = -1;
        pendingMoveY = -1;
    }

    /// <summary>
    /// Strips underscores, hyphens and spaces and lower-cases, so "Boss-Chimera" becomes
    /// "bosschimera". Null or empty input gives "".
    /// </summary>
    private string NormalizeDropType(string dropType)
    {
        if (string.IsNullOrEmpty(dropType))
        {
            return "";
        }

        return dropType.Replace("_", "").Replace("-", "").Replace(" ", "").ToLowerInvariant();
    }

    public void RefreshMap()
    {
        foreach (LandExploreMapNodeController landExploreMapNodeController in landExploreMapNodeControllers)
        {
            landExploreMapNodeController.RefreshNode();
        }
    }

    public void LockMap()
    {
        foreach (LandExploreMapNodeController landExploreMapNodeController in landExploreMapNodeControllers)
        {
            landExploreMapNodeController.LockNode();
        }
    }

    /// <summary>
    /// Item drops with a name are added to every loot entry whose name matches. If none matches, a
    /// new ExploreLootObj is appended to exploreMap.lootData along with a controller. A chimera
    /// tile that wasn't turned into an item adds axpPerChimera AXP the same way. An item drop
    /// without a name adds nothing.
    /// </summary>
    public void AddLoot(ExploreMapNodeObj mapNode)
    {
        if (mapNode == null)
        {
            return;
        }

        if (mapNode.IsItemDrop())
        {
            if (string.IsNullOrEmpty(mapNode.itemName))
            {
                return;
            }

            bool addedToExistingLoot = false;
            foreach (LandExploreLootNodeController lootNode in landExploreLootNodeControllers)
            {
                if (lootNode.exploreLootRef.itemName.Equals(mapNode.itemName))
                {
                    lootNode.AddLoot(mapNode.itemQuantity);
                    addedToExistingLoot = true;
                }
            }

            if (!addedToExistingLoot)
            {
                ExploreLootObj exploreLoot = new ExploreLootObj();
                exploreLoot.itemName = mapNode.itemName;
                exploreLoot.quantity = mapNode.itemQuantity;
                exploreMap.lootData.Add(exploreLoot);
                AddNewLootNode(exploreLoot);
            }
        }
        else if (mapNode.IsChimera())
        {
            bool addedToExistingLoot = false;
            int chimeraAxpQuantity = landExploreController.axpPerChimera;
            foreach (LandExploreLootNodeController lootNode in landExploreLootNodeControllers)
            {
                if (lootNode.exploreLootRef.itemName.Equals("AXP"))
                {
                    lootNode.AddLoot(chimeraAxpQuantity);
                    addedToExistingLoot = true;
                }
            }

            if (!addedToExistingLoot)
            {
                ExploreLootObj exploreLoot = new ExploreLootObj();
                exploreLoot.itemName = "AXP";
                exploreLoot.quantity = chimeraAxpQuantity;
                exploreMap.lootData.Add(exploreLoot);
                AddNewLootNode(exploreLoot);
            }
        }
    }

    /// <summary>
    /// Shows for example "3/10" for stamina. The explored format turns 0.456 into "46%". It also
    /// re-evaluates the camp button.
    /// </summary>
    public void UpdateStats()
    {
        staminaText.text = exploreMap.stamina.ToString() + "/" + exploreMap.totalStamina.ToString();
        healthText.text = exploreMap.health.ToString() + "/" + exploreMap.totalHealth.ToString();
        exploredText.text = string.Format("{0:0%}", exploreMap.GetExploredPercentage());
        RefreshCampButton();
    }

    /// <summary>
    /// Marks the harvest button busy and stops if the lobby won't start another request under the
    /// harvest key, then sends the wallet and session ids.
    /// </summary>
    public void HarvestExplore()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget harvestBusyTarget = LobbyBusyButtonUtility.Prepare(harvestButtonCanvasGroup);
        if (!lobbyController.TryBeginInlineRequest(ExploreHarvestRequestKey, harvestBusyTarget))
        {
            return;
        }

        HarvestExploreRequest harvestExploreRequest = new HarvestExploreRequest();
        HarvestExploreRequestData harvestExploreRequestData = new HarvestExploreRequestData(AxieSessionHelper.GetAccountWallet().id, exploringSessionNode.sessionRef.exploreSession.id);
        harvestExploreRequest.data = harvestExploreRequestData;

        APIHelper.HarvestExplore(harvestExploreRequest, CheckHarvestExploreResponse);
    }

    /// <summary>
    /// On success it applies the obtained items, counts one harvest, and refreshes header, quests
    /// and items. It shows the obtained panel only when there are items, then closes the map and
    /// removes the session from the explore list. Any failure ends the request and shows an error.
    /// </summary>
    public void CheckHarvestExploreResponse()
    {
        if (APIHelper.instance.harvestExploreResponse != null && APIHelper.instance.harvestExploreResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.harvestExploreResponse.data);

            AxieSessionHelper.UpdateHarvestCount(1);

            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items);
            lobbyController.EndInlineRequest(ExploreHarvestRequestKey);
            if (APIHelper.instance.harvestExploreResponse.data.obtainedItems.Count > 0)
            {
                obtainedController.SetObtainedList(APIHelper.instance.harvestExploreResponse.data);
                obtainedController.DisplayObtainedPanel();
            }
            HideLandExploreMapPanel();

            landExploreController.RemoveHarvestedSession(exploringSessionNode.sessionRef);
        }
        else
        {
            lobbyController.EndInlineRequest(ExploreHarvestRequestKey);
            string feedbackMessage = APIHelper.instance.harvestExploreResponse != null ? APIHelper.instance.harvestExploreResponse.resultMessage : "Something went wrong.";
            lobbyController.DisplayErrorPanel(feedbackMessage, false);
        }
    }

    /// <summary>
    /// Harvest is disabled and dimmed to 0.8 alpha during the first turn, and re-enabled from the
    /// second.
    /// </summary>
    public void RefreshHarvestButton()
    {
        if (exploreMap.IsFirstTurn())
        {
            harvestButtonCanvasGroup.interactable = false;
            harvestButtonCanvasGroup.alpha = 0.8f;
        }
        else
        {
            harvestButtonCanvasGroup.interactable = true;
            harvestButtonCanvasGroup.alpha = 1f;
        }
    }

    /// <summary>
    /// The camp button shows when the map isn't fully explored and stamina or health has run out,
    /// or when the boss rule applies. Because &amp;&amp; binds tighter than ||, the boss rule alone
    /// is enough even on a complete map. It is clickable and animated only when the wallet's gems
    /// cover the cost.
    /// </summary>
    public void RefreshCampButton()
    {
        bool incompleteMap = (exploreMap.GetExploredPercentage() < 1);
        bool revealedBossChimera = ShouldOfferCampForRevealedBossChimera();

        if (incompleteMap && (exploreMap.stamina <= 0 || exploreMap.health <= 0) || revealedBossChimera)
        {
            campExploreGemCostText.text = AxieFormulaHelper.GetCampExploreGemCost().ToString();
            campButtonRoot.SetActive(true);

            if (AxieSessionHelper.GetAccountWallet().gemAmount >= AxieFormulaHelper.GetCampExploreGemCost())
            {
                campButtonCanvasGroup.interactable = true;
                campButtonCanvasGroup.alpha = 1f;
                campButtonAnimation.enabled = true;
            }
            else
            {
                campButtonCanvasGroup.interactable = false;
                campButtonCanvasGroup.alpha = 0.8f;
                campButtonAnimation.enabled = false;
            }
        }
        else
        {
            campButtonRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Offers camp for a revealed boss only when health is below the threshold and max health
    /// reaches it. For example, health 3 with max 5 offers camp, but max 4 does not.
    /// </summary>
    private bool ShouldOfferCampForRevealedBossChimera()
    {
        return exploreMap != null && exploreMap.health < BossChimeraRequiredHealth && exploreMap.totalHealth >= BossChimeraRequiredHealth && HasRevealedBossChimera();
    }

    /// <summary>
    /// Stops at the first boss tile that is not unexplored; a null map or grid gives false.
    /// </summary>
    private bool HasRevealedBossChimera()
    {
        if (exploreMap == null)
        {
            return false;
        }

        ExploreMapNodeObj[,] exploreMapNodeList = exploreMap.GetNodeMap();
        if (exploreMapNodeList == null)
        {
            return false;
        }

        foreach (ExploreMapNodeObj mapNode in exploreMapNodeList)
        {
            if (mapNode != null && mapNode.IsBoss() && !mapNode.IsUnexplored())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The pending-move snapshot. -1 and "" mean no move is waiting, as set by ClearPendingMove.
    /// </summary>
    private int pendingMoveStatus = -1;
    private string pendingMoveDropType = "";
    private int pendingMoveX = -1;
    private int pendingMoveY = -1;
    /// <summary>
    /// Keys in "x:y" form, cleared on each map init.
    /// </summary>
    private HashSet<string> steppedTrapNodeKeys = new HashSet<string>();
    private HashSet<string> visitedShrineNodeKeys = new HashSet<string>();
}
