/*
 * Drives the UI of one tile on an exploration map from a node object and its map. Each RefreshNode
 * call hides every state root, then shows the roots, badge text and interactivity that match the
 * node's state and the player's stamina and health. Awake, and also RefreshNode, bind named child
 * roots and cache the default loot and chimera look before anything is changed. Clicks on several
 * roots go to MoveExplore, which passes this node back to the map controller. Until both mapRef
 * and mapNodeRef are set, a refresh shows an empty node.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

//NODE THAT STORES INFORMATION FOR EXPLORE AXIE SCENE
public class LandExploreMapNodeController : MonoBehaviour
{
    /// <summary>
    /// Used for trap and shrine visit lookups, as the fallback source of the chimera reward, and by
    /// MoveExplore, which calls it with no null check.
    /// </summary>
    public LandExploreMapController landExploreMapController;
    public GameObject lockRoot;
    public GameObject exploreRoot;
    public GameObject blockedExploreRoot;
    public GameObject revealedLootRoot;
    /// <summary>
    /// lootImage and lootQuantityText also carry the trap, shrine and boss badges, which retint the
    /// image, so every reset restores the cached default sprite and color.
    /// </summary>
    public UnityEngine.UI.Image lootImage;
    public TextMeshProUGUI lootQuantityText;
    public GameObject revealedChimeraRoot;
    public CanvasGroup rootCanvasGroup;
    /// <summary>
    /// Names of descendant objects looked up once at bind time; a missing child leaves its field
    /// null, and the state that needs it then uses its fallback or shows nothing.
    /// </summary>
    private const string RevealedBossChimeraRootName = "RevealedBossChimera";
    private const string RevealedBossThornberryRootName = "RevealedBossThornberry";
    private const string RevealedBossGhostRootName = "RevealedBossGhost";
    private const string RevealedActiveTrapRootName = "RevealedActiveTrap";
    private const string RevealedVisitedTrapRootName = "RevealedVisitedTrap";
    private const string RevealedActiveShrineRootName = "RevealedActiveShrine";
    private const string RevealedBlockedActiveShrineRootName = "RevealedBlockedActiveShrine";
    private const string RevealedVisitedShrineRootName = "RevealedVisitedShrine";
    /// <summary>
    /// Both Awake and RefreshNode call the bind and cache steps; these flags turn every later call
    /// into a no-op.
    /// </summary>
    private bool hasCachedPresentation = false;
    private bool hasBoundSpecialStateRoots = false;

    /// <summary>
    /// Captured from the image as set up before any change, so badges can be undone; these stay
    /// null and white when lootImage is missing.
    /// </summary>
    private Sprite defaultLootSprite;
    private Color defaultLootColor = Color.white;
    private UnityEngine.UI.Image revealedChimeraImage;
    private Color defaultChimeraColor = Color.white;
    private GameObject revealedBossChimeraRoot;
    private GameObject revealedBossThornberryRoot;
    private GameObject revealedBossGhostRoot;
    private GameObject revealedActiveTrapRoot;
    private GameObject revealedVisitedTrapRoot;
    private GameObject revealedActiveShrineRoot;
    private GameObject revealedBlockedActiveShrineRoot;
    private GameObject revealedVisitedShrineRoot;

    public ExploreMapNodeObj mapNodeRef;
    public ExploreMapObj mapRef;

    /// <summary>
    /// Binding must come first, because the special roots given buttons below are found by the bind
    /// step; caching must come before any badge has altered the image.
    /// </summary>
    private void Awake()
    {
        BindSpecialStateRoots();
        CacheDefaultPresentation();
        EnsureRootButton(revealedLootRoot);
        EnsureRootButton(lockRoot);
        EnsureRootButton(revealedBossChimeraRoot);
        EnsureRootButton(revealedBossThornberryRoot);
        EnsureRootButton(revealedBossGhostRoot);
        EnsureRootButton(revealedActiveShrineRoot);
        EnsureRootButton(revealedBlockedActiveShrineRoot);
    }

    /// <summary>
    /// The two neighbour flags are not read; RefreshNode works them out again from mapRef.
    /// </summary>
    public void UpdateMapNode(ExploreMapNodeObj updatedNode, bool isNeighbourExplored, bool isNeighbourBlocked)
    {
        mapNodeRef = updatedNode;
        RefreshNode();
    }

    public void SetMapNode(LandExploreMapController landExploreMapController, ExploreMapNodeObj mapNodeRef, ExploreMapObj mapRef)
    {
        this.landExploreMapController = landExploreMapController;
        this.mapNodeRef = mapNodeRef;
        this.mapRef = mapRef;
        RefreshNode();
    }

    /// <summary>
    /// Only interaction is turned off and alpha stays as it is; the next RefreshNode sets
    /// interactivity again and undoes this lock.
    /// </summary>
    public void LockNode()
    {
        if (rootCanvasGroup.interactable)
        {
            rootCanvasGroup.interactable = false;
        }
    }

    public void RefreshNode()
    {
        BindSpecialStateRoots();
        CacheDefaultPresentation();
        if (mapRef == null || mapNodeRef == null)
        {
            ShowEmptyNode();
            return;
        }

        // A node can be explored only with stamina and health both above zero; resolving needs
        // only health, or an unvisited pending shrine, so a healing shrine stays clickable at zero
        // health.
        bool hasStaminaBasic = (mapRef.stamina > 0);
        bool hasHealth = (mapRef.health > 0);
        bool isActionable = (hasStaminaBasic && hasHealth);
        bool canResolveNode = CanResolveCurrentNode(hasHealth);
        bool isFirstTurn = mapRef.IsFirstTurn();
        bool isSideNode = mapRef.IsSideNode(mapNodeRef);
        bool isNeighbourExplored = mapRef.HasExploredNeighbourNode(mapNodeRef);
        bool isNeighbourBlocked = mapRef.HasBlockedNeighbourNode(mapNodeRef);

        // On the first turn, side nodes are offered for exploring directly, with no explored
        // neighbour needed.
        if (mapNodeRef.IsUnexplored())
        {
            if (isFirstTurn && isSideNode)
            {
                ShowExploreNode(isActionable);
                return;
            }

            ShowUnexploredNode(isActionable, isNeighbourExplored, isNeighbourBlocked);
            return;
        }

        // Nodes waiting for an action use the explored view; shrines rely on this for their active
        // state.
        if (mapNodeRef.IsExplored() || mapNodeRef.IsPendingAction())
        {
            ShowExploredNode(canResolveNode);
            return;
        }

        if (mapNodeRef.IsBlocked())
        {
            ShowBlockedNode(canResolveNode);
            return;
        }

        // A node in no known state ends up with all roots hidden.
        ShowEmptyNode();
    }

    /// <summary>
    /// Runs once; with lootImage missing, the default sprite stays null and the color stays white.
    /// </summary>
    private void CacheDefaultPresentation()
    {
        if (hasCachedPresentation)
        {
            return;
        }

        if (lootImage != null)
        {
            defaultLootSprite = lootImage.sprite;
            defaultLootColor = lootImage.color;
        }

        if (revealedChimeraRoot != null)
        {
            revealedChimeraImage = revealedChimeraRoot.GetComponent<UnityEngine.UI.Image>();
            if (revealedChimeraImage != null)
            {
                defaultChimeraColor = revealedChimeraImage.color;
            }
        }

        hasCachedPresentation = true;
    }

    /// <summary>
    /// Searched once, so children added after the first bind are never found.
    /// </summary>
    private void BindSpecialStateRoots()
    {
        if (hasBoundSpecialStateRoots)
        {
            return;
        }

        revealedBossChimeraRoot = FindChildGameObject(RevealedBossChimeraRootName);
        revealedBossThornberryRoot = FindChildGameObject(RevealedBossThornberryRootName);
        revealedBossGhostRoot = FindChildGameObject(RevealedBossGhostRootName);
        revealedActiveTrapRoot = FindChildGameObject(RevealedActiveTrapRootName);
        revealedVisitedTrapRoot = FindChildGameObject(RevealedVisitedTrapRootName);
        revealedActiveShrineRoot = FindChildGameObject(RevealedActiveShrineRootName);
        revealedBlockedActiveShrineRoot = FindChildGameObject(RevealedBlockedActiveShrineRootName);
        revealedVisitedShrineRoot = FindChildGameObject(RevealedVisitedShrineRootName);
        hasBoundSpecialStateRoots = true;
    }

    private GameObject FindChildGameObject(string childName)
    {
        Transform child = FindChildTransform(transform, childName);
        if (child == null)
        {
            return null;
        }

        return child.gameObject;
    }

    /// <summary>
    /// Depth-first search in child order, starting at the children, so parentTransform itself is
    /// never matched; the first match found wins, even if the name repeats deeper or later.
    /// </summary>
    private Transform FindChildTransform(Transform parentTransform, string childName)
    {
        if (parentTransform == null)
        {
            return null;
        }

        for (int i = 0; i < parentTransform.childCount; i++)
        {
            Transform child = parentTransform.GetChild(i);
            if (child.name.Equals(childName))
            {
                return child;
            }

            Transform nestedChild = FindChildTransform(child, childName);
            if (nestedChild != null)
            {
                return nestedChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Gives the root a Button if it has none, using the root's own Graphic as the target. The
    /// runtime listener is removed first so repeated calls do not stack. It is not added again when
    /// the Button already has a serialized MoveExplore listener on this object, which would
    /// otherwise fire twice per click.
    /// </summary>
    private void EnsureRootButton(GameObject targetRoot)
    {
        if (targetRoot == null)
        {
            return;
        }

        Button rootButton = targetRoot.GetComponent<Button>();
        if (rootButton == null)
        {
            rootButton = targetRoot.AddComponent<Button>();
            rootButton.targetGraphic = targetRoot.GetComponent<Graphic>();
        }

        rootButton.onClick.RemoveListener(MoveExplore);
        if (!HasPersistentMoveExploreListener(rootButton))
        {
            rootButton.onClick.AddListener(MoveExplore);
        }
    }

    /// <summary>
    /// Matches serialized listeners only, by target object and by method name.
    /// </summary>
    private bool HasPersistentMoveExploreListener(Button button)
    {
        if (button == null)
        {
            return false;
        }

        for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
        {
            if (button.onClick.GetPersistentTarget(i) == this
                && button.onClick.GetPersistentMethodName(i) == "MoveExplore")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An explored neighbour allows exploring, unless a neighbour is also blocked, which shows the
    /// blocked frame; with no explored neighbour the lock frame shows. In every branch canExplore
    /// decides interactivity and dimming.
    /// </summary>
    private void ShowUnexploredNode(bool canExplore, bool isNeighbourExplored, bool isNeighbourBlocked)
    {
        if (isNeighbourExplored)
        {
            if (!isNeighbourBlocked)
            {
                ShowExploreNode(canExplore);
                return;
            }

            ShowBlockedExploreNode(canExplore);
            return;
        }

        ShowLockedFrameNode(canExplore);
    }

    /// <summary>
    /// A defeated chimera is checked before an item drop, and both before the special kinds, so a
    /// node matching several shows the first.
    /// </summary>
    private void ShowExploredNode(bool canResolve)
    {
        if (mapNodeRef.IsDefeatedChimera())
        {
            ShowDefeatedChimeraNode();
            return;
        }

        if (mapNodeRef.IsItemDrop())
        {
            ShowLootNode();
            return;
        }

        if (TryShowSpecialNode(canResolve))
        {
            return;
        }

        ShowEmptyNode();
    }

    /// <summary>
    /// Only a boss or chimera gets its own view on a blocked node; anything else shows the blocked
    /// explore frame.
    /// </summary>
    private void ShowBlockedNode(bool canResolve)
    {
        if (TryShowBlockingSpecialNode(canResolve))
        {
            return;
        }

        ShowBlockedExploreNode(canResolve);
    }

    private bool TryShowBlockingSpecialNode(bool canResolve)
    {
        if (mapNodeRef.IsBoss())
        {
            ShowBossNode(canResolve);
            return true;
        }

        if (mapNodeRef.IsChimera())
        {
            ShowActiveChimeraNode(canResolve);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Order sets priority: trap, including visited trap payloads, then shrine, boss, chimera, and
    /// last the consumed shrine and defeated boss payloads, which are checked only when no live
    /// type matches.
    /// </summary>
    private bool TryShowSpecialNode(bool canResolve)
    {
        if (mapNodeRef.IsTrap() || IsVisitedTrapPayload())
        {
            ShowTrapNode(canResolve);
            return true;
        }

        if (mapNodeRef.IsShrine())
        {
            ShowShrineNode(canResolve);
            return true;
        }

        if (mapNodeRef.IsBoss())
        {
            ShowBossNode(canResolve);
            return true;
        }

        if (mapNodeRef.IsChimera())
        {
            ShowActiveChimeraNode(canResolve);
            return true;
        }

        if (IsConsumedShrinePayload())
        {
            ShowConsumedShrineNode();
            return true;
        }

        if (IsDefeatedBossPayload())
        {
            ShowBossDefeatedNode();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Leaves the node non-interactive at full alpha; every Show method starts here, so no root or
    /// tint carries over from the last state.
    /// </summary>
    private void ResetNodeRoots()
    {
        SetActiveIfPresent(lockRoot, false);
        SetActiveIfPresent(exploreRoot, false);
        SetActiveIfPresent(blockedExploreRoot, false);
        SetActiveIfPresent(revealedLootRoot, false);
        SetActiveIfPresent(revealedChimeraRoot, false);
        SetActiveIfPresent(revealedBossChimeraRoot, false);
        SetActiveIfPresent(revealedBossThornberryRoot, false);
        SetActiveIfPresent(revealedBossGhostRoot, false);
        SetActiveIfPresent(revealedActiveTrapRoot, false);
        SetActiveIfPresent(revealedVisitedTrapRoot, false);
        SetActiveIfPresent(revealedActiveShrineRoot, false);
        SetActiveIfPresent(revealedBlockedActiveShrineRoot, false);
        SetActiveIfPresent(revealedVisitedShrineRoot, false);
        SetNodeInteraction(false, 1f);

        if (lootImage != null)
        {
            lootImage.sprite = defaultLootSprite;
            lootImage.color = defaultLootColor;
        }

        if (revealedChimeraImage != null)
        {
            revealedChimeraImage.color = defaultChimeraColor;
        }
    }

    /// <summary>
    /// Unavailable nodes are dimmed to 0.6 alpha and made non-interactive.
    /// </summary>
    private void ShowExploreNode(bool canExplore)
    {
        ResetNodeRoots();
        SetActiveIfPresent(exploreRoot, true);
        SetNodeInteraction(canExplore, canExplore ? 1f : 0.6f);
    }

    private void ShowLockedFrameNode(bool canShowFeedback)
    {
        ResetNodeRoots();
        SetActiveIfPresent(lockRoot, true);
        SetNodeInteraction(canShowFeedback, canShowFeedback ? 1f : 0.6f);
    }

    private void ShowBlockedExploreNode(bool canShowFeedback)
    {
        ResetNodeRoots();
        SetActiveIfPresent(blockedExploreRoot, true);
        SetNodeInteraction(canShowFeedback, canShowFeedback ? 1f : 0.6f);
    }

    /// <summary>
    /// Traps are never interactive; a stepped trap is shown with the visited root at 0.8 alpha.
    /// With no root bound, a health badge reading USED or -1 is shown.
    /// </summary>
    private void ShowTrapNode(bool canResolve)
    {
        ResetNodeRoots();
        if (IsTrapStepped())
        {
            ShowStateRoot(revealedVisitedTrapRoot, false, 0.8f, delegate
            {
                SetSpecialBadge(ResourceHelper.LoadEffectSprite("StealHealth"), "USED", new Color(0.7f, 0.45f, 0.45f, 1f));
                SetNodeInteraction(false, 0.8f);
            });
            return;
        }

        ShowStateRoot(revealedActiveTrapRoot, false, 1f, delegate
        {
            SetSpecialBadge(ResourceHelper.LoadEffectSprite("StealHealth"), "-1", new Color(1f, 0.35f, 0.25f, 1f));
            SetNodeInteraction(false, 1f);
        });
    }

    /// <summary>
    /// A shrine that is not pending or already visited falls through to the consumed view; a
    /// blocked neighbour swaps only the root shown, not whether it can be clicked.
    /// </summary>
    private void ShowShrineNode(bool canResolve)
    {
        ResetNodeRoots();
        if (!mapNodeRef.IsPendingAction() || IsShrineVisited())
        {
            ShowConsumedShrineNode();
            return;
        }

        // Uses the same neighbour test as isNeighbourBlocked in RefreshNode.
        GameObject stateRoot = IsBlockedByChimeraNeighbour()
            ? revealedBlockedActiveShrineRoot
            : revealedActiveShrineRoot;

        ShowStateRoot(stateRoot, canResolve, canResolve ? 1f : 0.6f, delegate
        {
            SetSpecialBadge(ResourceHelper.LoadEffectSprite("Heal"), "+2", new Color(0.45f, 1f, 0.65f, 1f));
            SetNodeInteraction(canResolve, canResolve ? 1f : 0.6f);
        });
    }

    private void ShowConsumedShrineNode()
    {
        ResetNodeRoots();
        ShowStateRoot(revealedVisitedShrineRoot, false, 0.8f, delegate
        {
            SetSpecialBadge(ResourceHelper.LoadEffectSprite("Heal"), "USED", new Color(0.55f, 0.75f, 0.6f, 1f));
            SetNodeInteraction(false, 0.8f);
        });
    }

    /// <summary>
    /// Ghost takes precedence over Thornberry, and any other boss uses the chimera boss root.
    /// Without the root, the plain chimera root is shown with a red-orange tint, which the next
    /// reset clears.
    /// </summary>
    private void ShowBossNode(bool canResolve)
    {
        ResetNodeRoots();
        GameObject stateRoot = mapNodeRef != null && mapNodeRef.IsBossGhost()
            ? revealedBossGhostRoot
            : (mapNodeRef != null && mapNodeRef.IsBossThornberry() ? revealedBossThornberryRoot : revealedBossChimeraRoot);
        ShowStateRoot(stateRoot, canResolve, canResolve ? 1f : 0.6f, delegate
        {
            SetActiveIfPresent(revealedChimeraRoot, true);
            if (revealedChimeraImage != null)
            {
                revealedChimeraImage.color = new Color(1f, 0.28f, 0.12f, 1f);
            }
            SetNodeInteraction(canResolve, canResolve ? 1f : 0.6f);
        });
    }

    /// <summary>
    /// Always a chest badge with no state root, non-interactive at 0.8 alpha.
    /// </summary>
    private void ShowBossDefeatedNode()
    {
        ResetNodeRoots();
        SetSpecialBadge(ResourceHelper.LoadItemSprite("MetaChest"), "OPEN", new Color(0.85f, 0.85f, 0.85f, 1f));
        SetNodeInteraction(false, 0.8f);
    }

    private void ShowActiveChimeraNode(bool canResolve)
    {
        ResetNodeRoots();
        SetActiveIfPresent(revealedChimeraRoot, true);
        SetNodeInteraction(canResolve, canResolve ? 1f : 0.6f);
    }

    /// <summary>
    /// Interaction stays off as set by the reset, at full alpha.
    /// </summary>
    private void ShowDefeatedChimeraNode()
    {
        ResetNodeRoots();
        SetActiveIfPresent(revealedLootRoot, true);
        SetLootSprite(ResourceHelper.LoadItemSprite("AXP"));
        SetLootQuantity(GetDefeatedChimeraRewardQuantity().ToString());
    }

    /// <summary>
    /// An empty item name shows only the quantity over the default sprite. Names missing from the
    /// item database keep the default sprite but still show the x-prefixed quantity.
    /// </summary>
    private void ShowLootNode()
    {
        ResetNodeRoots();
        SetActiveIfPresent(revealedLootRoot, true);

        string itemName = mapNodeRef.itemName;
        if (string.IsNullOrEmpty(itemName))
        {
            SetLootQuantity("x" + mapNodeRef.itemQuantity.ToString());
            return;
        }

        if (itemName.Equals("Shard"))
        {
            SetLootSprite(ResourceHelper.LoadItemSprite(itemName));
            // Integer division truncates, so 2500 shows as 2K and 999 as 0K.
            int shardQuantity = (mapNodeRef.itemQuantity / 1000);
            SetLootQuantity(shardQuantity.ToString() + "K");
            return;
        }

        if (itemName.Equals("Gem") || itemName.Equals("AXP"))
        {
            SetLootSprite(ResourceHelper.LoadItemSprite(itemName));
            SetLootQuantity(mapNodeRef.itemQuantity.ToString());
            return;
        }

        ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByName(mapNodeRef.itemName);
        if (itemBaseObj != null)
        {
            SetLootSprite(ResourceHelper.LoadItemSprite(itemBaseObj.imageUrl));
        }
        SetLootQuantity("x" + mapNodeRef.itemQuantity.ToString());
    }

    private void ShowEmptyNode()
    {
        ResetNodeRoots();
    }

    /// <summary>
    /// SetLootSprite resets the color to the default, so the badge color must be set after it.
    /// </summary>
    private void SetSpecialBadge(Sprite sprite, string text, Color color)
    {
        SetActiveIfPresent(revealedLootRoot, true);
        SetLootSprite(sprite);
        if (lootImage != null)
        {
            lootImage.color = color;
        }
        SetLootQuantity(text);
    }

    private void SetLootSprite(Sprite sprite)
    {
        if (lootImage != null)
        {
            // A null sprite, such as a failed load, falls back to the cached default.
            lootImage.sprite = (sprite != null ? sprite : defaultLootSprite);
            lootImage.color = defaultLootColor;
        }
    }

    private void SetLootQuantity(string quantity)
    {
        if (lootQuantityText != null)
        {
            lootQuantityText.text = quantity;
        }
    }

    /// <summary>
    /// An AXP drop with a positive quantity gives its own amount; otherwise the controller's
    /// per-chimera amount is used, and with no controller, 0. For example, itemName AXP with
    /// quantity 0 falls through to axpPerChimera.
    /// </summary>
    private int GetDefeatedChimeraRewardQuantity()
    {
        if (mapNodeRef != null
            && !string.IsNullOrEmpty(mapNodeRef.itemName)
            && mapNodeRef.itemName.Equals("AXP")
            && mapNodeRef.itemQuantity > 0)
        {
            return mapNodeRef.itemQuantity;
        }

        if (landExploreMapController != null && landExploreMapController.landExploreController != null)
        {
            return landExploreMapController.landExploreController.axpPerChimera;
        }

        return 0;
    }

    /// <summary>
    /// With a bound root, the fallback is skipped and the given interactivity applies; with no
    /// root, only the fallback runs, so each fallback sets its own interaction.
    /// </summary>
    private void ShowStateRoot(GameObject stateRoot, bool interactable, float alpha, Action fallbackAction)
    {
        if (stateRoot == null)
        {
            if (fallbackAction != null)
            {
                fallbackAction();
            }
            return;
        }

        SetActiveIfPresent(stateRoot, true);
        SetNodeInteraction(interactable, alpha);
    }

    /// <summary>
    /// Without a CanvasGroup this does nothing, and the node keeps whatever state it had.
    /// </summary>
    private void SetNodeInteraction(bool interactable, float alpha)
    {
        if (rootCanvasGroup != null)
        {
            rootCanvasGroup.interactable = interactable;
            rootCanvasGroup.alpha = alpha;
        }
    }

    /// <summary>
    /// A drop type of None together with an item name marks something already used up; here, a
    /// shrine.
    /// </summary>
    private bool IsConsumedShrinePayload()
    {
        return mapNodeRef.HasDropType("None") && !string.IsNullOrEmpty(mapNodeRef.itemName) && mapNodeRef.itemName.Equals("Shrine");
    }

    /// <summary>
    /// With health above zero every node can be resolved; at zero, only an unvisited pending shrine
    /// can.
    /// </summary>
    private bool CanResolveCurrentNode(bool hasHealth)
    {
        if (hasHealth)
        {
            return true;
        }

        return mapNodeRef != null
            && mapNodeRef.IsPendingAction()
            && mapNodeRef.IsShrine()
            && !IsShrineVisited();
    }

    private bool IsVisitedTrapPayload()
    {
        return mapNodeRef.IsTrapBroken() || (mapNodeRef.HasDropType("None") && !string.IsNullOrEmpty(mapNodeRef.itemName) && mapNodeRef.itemName.Equals("Trap"));
    }

    /// <summary>
    /// Stepped if the node data says so or if the controller has recorded a step on this node.
    /// </summary>
    private bool IsTrapStepped()
    {
        return IsVisitedTrapPayload() || (landExploreMapController != null && landExploreMapController.IsTrapStepped(mapNodeRef));
    }

    /// <summary>
    /// A shrine node in the explored state counts as visited, as does a consumed payload or a visit
    /// recorded by the controller.
    /// </summary>
    private bool IsShrineVisited()
    {
        return (mapNodeRef.IsExplored() && mapNodeRef.IsShrine()) || IsConsumedShrinePayload() || (landExploreMapController != null && landExploreMapController.IsShrineVisited(mapNodeRef));
    }

    private bool IsBlockedByChimeraNeighbour()
    {
        return mapRef != null && mapNodeRef != null && mapRef.HasBlockedNeighbourNode(mapNodeRef);
    }

    /// <summary>
    /// Any of the three boss names with drop type None is shown as a defeated boss chest.
    /// </summary>
    private bool IsDefeatedBossPayload()
    {
        return mapNodeRef.HasDropType("None") && !string.IsNullOrEmpty(mapNodeRef.itemName)
            && (mapNodeRef.itemName.Equals("BossChimera")
                || mapNodeRef.itemName.Equals("BossThornberry")
                || mapNodeRef.itemName.Equals("BossGhost"));
    }

    private void SetActiveIfPresent(GameObject target, bool active)
    {
        if (target != null)
        {
            target.SetActive(active);
        }
    }

    /// <summary>
    /// The name must stay MoveExplore, because HasPersistentMoveExploreListener matches serialized
    /// listeners by this exact string.
    /// </summary>
    public void MoveExplore()
    {
        landExploreMapController.MoveExplore(this);
    }
}
