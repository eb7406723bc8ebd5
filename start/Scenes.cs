// The start's scenes: what Unity would load from the scene files, made in code (root controllers, their serialized fields, prefabs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable SYSLIB0050

namespace GameStart
{
    public static class Scenes
    {
        public const string MainMenu = "MainMenu";
        public const string Lobby = "Lobby";
        public const string Battle = "Battle";
        public const string CraftLab = "CraftLab";

        private static readonly Assembly Game = typeof(LoginController).Assembly;

        // The root controllers each scene holds (one object each unless listed twice): those the jobs start from, and those
        // that no field names but the code finds or a player reaches (settings, leaderboard and marketplace menus, ...).
        private static readonly Dictionary<string, Type[]> Roots = new Dictionary<string, Type[]>
        {
            { MainMenu, new[] { typeof(LoginController), typeof(SSOController), typeof(MobileQrLoginScanner), typeof(DesktopQrLoginImporter), typeof(DebugController), typeof(KeyboardController),
                typeof(MavisIdController), typeof(ResolveDNSController) } },
            { Lobby, new[] { typeof(AxieLobbyController), typeof(AxieSettingController), typeof(LeaderboardSelectController), typeof(MarketplaceModeSelectController),
                typeof(EventQuestController), typeof(QuestGuidanceController), typeof(SpeedController), typeof(TipsController) } },
            { Battle, new[] { typeof(AxieBattleController), typeof(AxieBattleUIController), typeof(BattleState), typeof(BoardState), typeof(PlayerState), typeof(PlayerState), typeof(AxieBattleInputController), typeof(AxieBattleInputController),
                typeof(SpeedController), typeof(SkillCastController), typeof(SkillCastController), typeof(SkillCastController) } },
            { CraftLab, new[] { typeof(AxieCraftLabController), typeof(AxieSearchController), typeof(AxieCraftDetailsController), typeof(EnlistAxieController), typeof(SkillIndexController) } },
        };

        // Root controllers of one scene that another scene's fields name too (the Lobby has its own skill index).
        private static readonly HashSet<Type> InMoreScenes = new HashSet<Type> { typeof(SkillIndexController) };

        // Kept across scenes by their own DontDestroyOnLoad; placed in the first scene.
        private static readonly Type[] Persistent = { typeof(APIHelper), typeof(AxieSessionHelper), typeof(AxieDatabaseHelper), typeof(ResourceHelper), typeof(AxieFormulaHelper) };

        // What only the code tells. Prefab fields (named ...Prefab or ...Template, or listed here): the components the code takes
        // from their clones.
        private static readonly Dictionary<string, Type[]> PrefabComponents = new Dictionary<string, Type[]>
        {
            { "ArenaHistoryController.arenaHistoryNodePrefab", new[] { typeof(ArenaHistoryNodeController) } },
            { "ArenaLeaderboardController.arenaLeaderboardNodePrefab", new[] { typeof(ArenaLeaderboardNodeController) } },
            { "AxieStageSelectController.stageNodePrefab", new[] { typeof(AxieStageNodeController) } },
            { "AxieStageSelectController.stageGroupNodePrefab", new[] { typeof(AxieStageGroupNodeController) } },
            { "DailyLoginController.dailyLoginNodePrefab", new[] { typeof(DailyLoginNodeController) } },
            { "DojoAxieSelectController.dojoAxieSelectNodePrefab", new[] { typeof(DojoAxieSelectNodeController) } },
            { "DojoManageController.dojoManageNodePrefab", new[] { typeof(DojoManageNodeController) } },
            { "EditTeamController.axieSelectionPrefab", new[] { typeof(AxieSelectionController) } },
            { "EnlistAxieController.axieCraftSelectionPrefab", new[] { typeof(AxieCraftSelectionController) } },
            { "HunterLeaderboardController.hunterLeaderboardNodePrefab", new[] { typeof(HunterLeaderboardNodeController) } },
            { "LandExploreController.landExploreNodePrefab", new[] { typeof(LandExploreNodeController) } },
            { "MailboxController.mailboxNodePrefab", new[] { typeof(MailboxNodeController) } },
            { "MarketplaceBidHistoryController.bidHistoryNodePrefab", new[] { typeof(MarketplaceBidHistoryNodeController) } },
            { "ObtainedController.obtainedNodePrefab", new[] { typeof(ObtainedNodeController) } },
            { "PrimalEnchantController.primalEnchantNodePrefab", new[] { typeof(PrimalEnchantNodeController) } },
            { "ProfileController.profileSelectPrefab", new[] { typeof(ProfileSelectController) } },
            { "QuestController.questNodePrefab", new[] { typeof(QuestNodeController) } },
            { "ShopController.shopNodePrefab", new[] { typeof(ShopNodeController) } },
            { "TeamSelectController.teamSelectNodePrefab", new[] { typeof(TeamSelectNodeController) } },
            { "ValorLeaderboardController.valorLeaderboardNodePrefab", new[] { typeof(ValorLeaderboardNodeController) } },
            { "WildExploreLeaderboardController.wildExploreLeaderboardNodePrefab", new[] { typeof(WildExploreLeaderboardNodeController) } },
            { "ForgeController.metaNodePrefab", new[] { typeof(MetaForgeNodeController) } },
            { "ForgeController.metaCraftNodePrefab", new[] { typeof(MetaForgeNodeController) } },
            { "ManaForgeController.manaCoreNodePrefab", new[] { typeof(ManaForgeNodeController) } },
            { "PrimalForgeController.primalNodePrefab", new[] { typeof(PrimalForgeNodeController) } },
            { "ScrollForgeController.scrollNodePrefab", new[] { typeof(ScrollForgeNodeController) } },
            { "ScrollForgeController.scrollCraftNodePrefab", new[] { typeof(ScrollForgeNodeController) } },
            { "InventoryController.inventoryNodePrefab", new[] { typeof(InventoryNodeController) } },
            { "ManaCoreSelectController.manaCoreSelectPrefab", new[] { typeof(ManaCoreSelectNodeController) } },
            { "PrimalCoreSelectController.primalCoreSelectPrefab", new[] { typeof(PrimalCoreSelectNodeController) } },
            { "MetaSelectController.metaSelectPrefab", new[] { typeof(MetaSelectNodeController) } },
            { "SkillSelectController.skillSelectPrefab", new[] { typeof(SkillSelectNodeController) } },
            { "SkillIndexController.skillIndexPrefab", new[] { typeof(SkillIndexNodeController) } },
            { "MarketplaceBuyController.marketplaceAuctionItemNodePrefab", new[] { typeof(MarketplaceAuctionItemNodeController) } },
            { "MarketplaceBuyController.marketplaceItemBidNodePrefab", new[] { typeof(MarketplaceBidNodeController) } },
            { "MarketplaceSellController.marketplaceSellItemNodePrefab", new[] { typeof(MarketplaceSellItemNodeController) } },
            { "MarketplaceSellController.marketplaceListingItemNodePrefab", new[] { typeof(MarketplaceListingItemNodeController) } },
            { "DojoChallengeController.dojoNodePrefab", new[] { typeof(DojoChallengeNodeController) } },
            { "DojoSelectionController.dojoNodePrefab", new[] { typeof(DojoNodeController) } },
            { "DojoChallengeLeaderboardController.dojoLeaderboardNodePrefab", new[] { typeof(DojoChallengeLeaderboardNodeController) } },
            { "WildHuntLeaderboardController.leaderboardNodePrefab", new[] { typeof(WildHuntLeaderboardNodeController) } },
            { "LandExploreMapController.mapNodePrefab", new[] { typeof(LandExploreMapNodeController), typeof(LandExploreLootNodeController) } },
            { "LandExploreMapController.lootNodePrefab", new[] { typeof(LandExploreLootNodeController) } },
            { "SeasonRewardController.freeRewardNodePrefab", new[] { typeof(SeasonRewardNodeController) } },
            { "SeasonRewardController.eliteRewardNodePrefab", new[] { typeof(SeasonRewardNodeController) } },
            { "SeasonRewardController.sliderCountNodePrefab", new[] { typeof(SeasonRewardCountNodeController) } },
            { "SpiritForgeController.skillNodePrefab", new[] { typeof(SpiritForgeSkillNodeController) } },
            { "TeamSelectController.teamSelectNewNodePrefab", new[] { typeof(TeamCreateController) } },
            { "AxieBattleUIController.actionPrefab", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "AxieBattleUIController.comboPrefab", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.defTextEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.missTextEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.critTextEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.critTextNoShakeEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.damageTextEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.damageTextNoShakeEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.healTextEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.shieldTextEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.gainTextEffect", new[] { typeof(CartoonFX.CFXR_ParticleText_Runtime) } },
            { "PlayerState.hitEffect", new Type[0] },
            { "PlayerState.healEffect", new Type[0] },
            { "PlayerState.shieldEffect", new Type[0] },
            { "PlayerState.skillCastEffect", new Type[0] },
            { "GemState.explodeEffects", new Type[0] },
            { "BoardState.gemPrefabs", new[] { typeof(GemState), typeof(Rigidbody2D), typeof(BoxCollider2D) } },
            { "BoardState.specialGemPrefabs", new[] { typeof(GemState), typeof(Rigidbody2D), typeof(BoxCollider2D) } },
        };

        // Components the code takes from an object a field names (for a ScrollRect: from its content) without adding them itself.
        private static readonly Dictionary<string, Type[]> ExtraComponents = new Dictionary<string, Type[]>
        {
            { "ArenaHistoryController.scrollRect", new[] { typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) } },
            { "AxieStageSelectController.scrollRect", new[] { typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter) } },
            { "LandExploreController.scrollRect", new[] { typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter) } },
            { "ObtainedController.scrollRect", new[] { typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter) } },
            { "PartSelectController.skillScrollRect", new[] { typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) } },
            { "ProfileController.scrollRect", new[] { typeof(GridLayoutGroup), typeof(ContentSizeFitter) } },
            { "ShopController.scrollRect", new[] { typeof(GridLayoutGroup), typeof(ContentSizeFitter) } },
            { "SkillIndexController.scrollRect", new[] { typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) } },
            { "TeamSelectController.scrollRect", new[] { typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) } },
            { "SpiritForgeController.skillContentRoot", new[] { typeof(GridLayoutGroup), typeof(ContentSizeFitter) } },
            { "SpiritForgeController.skillPanelContentRoot", new[] { typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) } },
            { "SpiritMorphController.skillScrollRoot", new[] { typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) } },
            { "SpiritMorphController.manageMorphRoot", new[] { typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) } },
            { "AxieBattleUIController.retryButton", new[] { typeof(CanvasGroup) } },
            { "EditTeamController.editTeamRoot", new[] { typeof(CanvasGroup) } },
            { "ForgeController.upgradeButtonRoot", new[] { typeof(CanvasGroup) } },
            { "ManaForgeController.resetButtons", new[] { typeof(CanvasGroup) } },
            { "ManaForgeController.salvageButtons", new[] { typeof(CanvasGroup) } },
            { "SeasonInfoController.seasonPassOffRoot", new[] { typeof(Image) } },
            { "SeasonInfoController.seasonPassOnRoot", new[] { typeof(Image) } },
            { "LandScoutIndexPopupController.popupRoot", new[] { typeof(Button) } },
            { "AxieLobbyController.wildHuntButton", new[] { typeof(Button) } },
            { "AxieStageSelectController.battleButtonCanvasGroup", new[] { typeof(Button) } },
        };

        // Children the code finds by name under an object a field names: the child's name and the component it takes from it.
        private static readonly Dictionary<string, KeyValuePair<string, Type>> NamedChildren = new Dictionary<string, KeyValuePair<string, Type>>
        {
            { "LoginController.errorPanel", new KeyValuePair<string, Type>("Error_Message", typeof(TextMeshProUGUI)) },
        };

        // Children a prefab or node template holds that the code finds by name in its clones: name and component (null: none).
        private static readonly Dictionary<string, KeyValuePair<string, Type>[]> PrefabChildren = new Dictionary<string, KeyValuePair<string, Type>[]>
        {
            { "EventQuestController.questNodeTemplate", new[] {
                new KeyValuePair<string, Type>("Text_Title", typeof(TextMeshProUGUI)), new KeyValuePair<string, Type>("Text_Description", typeof(TextMeshProUGUI)),
                new KeyValuePair<string, Type>("Text_Progress", typeof(TextMeshProUGUI)), new KeyValuePair<string, Type>("Text_Reward", typeof(TextMeshProUGUI)),
                new KeyValuePair<string, Type>("Button_Claim", typeof(Button)), new KeyValuePair<string, Type>("Button_Go", typeof(Button)),
                new KeyValuePair<string, Type>("Claimed", null), new KeyValuePair<string, Type>("Locked", null) } },
            { "AccessoriesIndexPopupController.accessoryNodeTemplate", new[] {
                new KeyValuePair<string, Type>("AccessoryName", typeof(TextMeshProUGUI)), new KeyValuePair<string, Type>("AccessoryImage", typeof(Image)),
                new KeyValuePair<string, Type>("StatImage", typeof(Image)), new KeyValuePair<string, Type>("StatName", typeof(TextMeshProUGUI)),
                new KeyValuePair<string, Type>("StatValue", typeof(TextMeshProUGUI)) } },
            { "LandScoutIndexPopupController.landNodeTemplate", new[] {
                new KeyValuePair<string, Type>("LandName", typeof(TextMeshProUGUI)), new KeyValuePair<string, Type>("LandImage", typeof(Image)),
                new KeyValuePair<string, Type>("Info", typeof(Button)), new KeyValuePair<string, Type>("StatGroup", null),
                new KeyValuePair<string, Type>("StatGroup/MapSizeStat", null), new KeyValuePair<string, Type>("StatGroup/MapSizeStat/MapSize", typeof(Image)),
                new KeyValuePair<string, Type>("StatGroup/MapSizeStat/Count", typeof(TextMeshProUGUI)), new KeyValuePair<string, Type>("StatGroup/RateStat", null),
                new KeyValuePair<string, Type>("StatGroup/RateStat/Rate", typeof(Image)), new KeyValuePair<string, Type>("StatGroup/RateStat/Count", typeof(TextMeshProUGUI)),
                new KeyValuePair<string, Type>("StatGroup/PremiumStat", null), new KeyValuePair<string, Type>("StatGroup/PremiumStat/Premium", typeof(Image)) } },
            { "LandDropIndexPopupController.landDropNodeTemplate", new[] {
                new KeyValuePair<string, Type>("RarityFrame", typeof(Image)), new KeyValuePair<string, Type>("DropImage", typeof(Image)),
                new KeyValuePair<string, Type>("DropName", typeof(TextMeshProUGUI)), new KeyValuePair<string, Type>("Quantity", typeof(TextMeshProUGUI)),
                new KeyValuePair<string, Type>("StatRate", null), new KeyValuePair<string, Type>("StatRate/Image", typeof(Image)),
                new KeyValuePair<string, Type>("StatRate/Text_Value", typeof(TextMeshProUGUI)), new KeyValuePair<string, Type>("Stat", null),
                new KeyValuePair<string, Type>("Stat/Image", typeof(Image)), new KeyValuePair<string, Type>("Stat/Text_Value", typeof(TextMeshProUGUI)) } },
        };

        // Array lengths the code indexes (default: DefaultArrayLength for object arrays, empty for value arrays).
        private static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>
        {
            { "BoardState.gemPrefabs", 4 },
            { "BoardState.gemStats", 5 },
            { "AxieBattleUIController.*", 6 },
            { "PlayerState.resources", 4 },
            { "PlayerState.axies", 3 },
            { "EditTeamController.axieSelectedControllers", 3 },
            { "AxieSelectedController.*", 3 },
            { "PrimalCoreSelectNodeController.*", 3 },
            { "MetaSelectNodeController.*", 3 },
            { "ManaCoreSelectNodeController.*", 3 },
            { "SkillSelectController.levelSelectCanvasGroups", 7 },
            { "SkillSelectController.levelSelectedRoots", 7 },
            { "AxieEquipmentController.scrollOnRoots", PartCount },
            { "AxieEquipmentController.scrollOffRoots", PartCount },
            { "AxieDetailsController.*", PartCount }, { "AxieDetailsController.focusedTabs", 3 }, { "AxieDetailsController.inactiveTabs", 3 },
            { "AxieDetailsController.activeGemRequirement", 4 },
            { "AxieSettingController.settingButtonControllers", 3 }, { "TipsController.tipsObjects", 1 },
            { "AxieCraftDetailsController.*", PartCount }, { "AxieCraftDetailsController.focusedTabs", 3 }, { "AxieCraftDetailsController.inactiveTabs", 3 },
            { "AxieCraftDetailsController.activeGemRequirement", 4 },
            { "GemState.explodeEffects", 1 },
            { "DojoChallengeController.dojoChallengeNodeControllers", 0 },
            { "DojoChallengeController.trainerPartImages", PartCount },
            { "DojoChallengeController.trainerPartLevelTexts", PartCount },
            { "DojoChallengeController.trainerPartNameTexts", PartCount },
            { "DojoChallengeController.trainerPartSelectedFrames", PartCount },
            // An axie the scene holds in an empty slot (a battle side's unused AxieState) has no parts.
            { "Axie.parts", 0 },
            { "DojoAxieSelectController.dojoAxieSelectNodeControllers", 0 },
            { "ForgeController.traitRoots", 5 }, { "ForgeController.traitUpgradeRoots", 5 }, { "ForgeController.traitBorderImages", 5 },
            { "ForgeController.traitTypeTexts", 5 }, { "ForgeController.traitValueTexts", 5 }, { "ForgeController.specialRoots", 5 },
            { "ForgeController.specialUpgradeRoots", 5 }, { "ForgeController.specialBorderImages", 5 }, { "ForgeController.specialTypeTexts", 5 },
            { "ForgeController.specialValueTexts", 5 },
            { "MarketplaceSellController.traitRoots", 5 }, { "MarketplaceSellController.traitBorderImages", 5 }, { "MarketplaceSellController.traitTypeTexts", 5 },
            { "MarketplaceSellController.traitValueTexts", 5 }, { "MarketplaceSellController.specialRoots", 5 }, { "MarketplaceSellController.specialBorderImages", 5 },
            { "MarketplaceSellController.specialTypeTexts", 5 }, { "MarketplaceSellController.specialValueTexts", 5 },
            { "MarketplaceAuctionItemBidController.traitRoots", 5 }, { "MarketplaceAuctionItemBidController.traitBorderImages", 5 },
            { "MarketplaceAuctionItemBidController.traitTypeTexts", 5 }, { "MarketplaceAuctionItemBidController.traitValueTexts", 5 },
            { "MarketplaceAuctionItemBidController.specialRoots", 5 }, { "MarketplaceAuctionItemBidController.specialBorderImages", 5 },
            { "MarketplaceAuctionItemBidController.specialTypeTexts", 5 }, { "MarketplaceAuctionItemBidController.specialValueTexts", 5 },
            { "PrimalForgeController.primalCoreEffectRoots", 3 }, { "PrimalForgeController.effectTypeImages", 3 }, { "PrimalForgeController.primalCoreFactorTexts", 3 },
            { "PrimalEnchantController.primalCoreEffectRoots", 3 }, { "PrimalEnchantController.effectTypeImages", 3 }, { "PrimalEnchantController.primalCoreFactorTexts", 3 },
            { "QuestController.*", 4 },
            { "PartSelectController.*", PartCount },
            { "DojoSelectionController.*", PartCount },
            { "DojoNodeController.trainerStarImages", 4 },
            { "LandExploreAxieSelectController.*", 5 },
            { "LandExploreMapController.mapNodeContentRoot", 9 },
            { "SpiritMorphController.morphEffectRoots", PartCount },
            { "SpiritMorphController.scrollOnRoots", PartCount },
            { "SpiritMorphController.scrollOffRoots", PartCount },
        };

        // Game components that are never the scene's shared object, though their names say "Controller".
        private static readonly HashSet<Type> OwnTypes = new HashSet<Type>
        {
            typeof(AxieMixerController),
        };

        // Other objects a scene leaves hidden (overlays that block the board while shown).
        private static readonly HashSet<string> StartHidden = new HashSet<string>
        {
            "AxieBattleInputController.tipsBlocker", "AxieBattleInputController.settingsBlocker", "AxieBattleInputController.cursorBox",
        };

        // Fields the code sets while playing (the selected gem, the current player...): a scene leaves them empty.
        private static readonly HashSet<string> LeftEmpty = new HashSet<string>
        {
            "BoardState.postSwapGem", "AxieBattleInputController.selectedGem", "AxieBattleInputController.fromGem", "AxieBattleInputController.targetGem",
            "AxieBattleInputController.selectedBox", "BattleState.currentPlayer", "BattleState.targetPlayer", "BattleState.currentAxie",
            "AxieBattleController.loserPlayer", "AxieBattleUIController.currPopupAxie", "DojoManageController.pendingCollectNodeController",
        };

        // Fields that name their prefab's own root object (a node shown and hidden as a whole).
        private static readonly HashSet<string> OwnRoot = new HashSet<string>
        {
            "DojoManageNodeController.rootPanel",
        };

        // Fields whose object sits under a child of the owner of that name, where the code looks for it by name.
        private static readonly Dictionary<string, string> UnderNamed = new Dictionary<string, string>
        {
            { "DojoManageNodeController.axieMixer", "PlayerTag" },
            { "AxieSelectedController.axieMixer", "axieRootPanel" }, { "AxieSelectedController.axieName", "axieRootPanel" },
            { "AxieSelectedController.axieLevel", "axieRootPanel" }, { "AxieSelectedController.axieSpiritGrade", "axieRootPanel" },
            { "AxieSelectionController.axieMixer", "rootObject" }, { "AxieSelectionController.axieName", "rootObject" },
            { "AxieSelectionController.axieLevel", "rootObject" }, { "AxieSelectionController.axieSpiritGrade", "rootObject" },
            { "SkillSelectController.levelSelectedRoots[]", "skillSelectRoot/levelSelectCanvasGroups[]" },
            { "QuestController.claimableCountFocusedTexts[]", "questPanel/claimableCountFocusedRootObjects[]" },
            { "QuestController.claimableCountUnfocusedTexts[]", "questPanel/claimableCountUnfocusedRootObjects[]" },
            { "EventQuestController.dayText", "eventQuestPanel" }, { "EventQuestController.scrollRect", "eventQuestPanel" },
            { "EventQuestController.contentRoot", "eventQuestPanel" },
            { "ShopController.itemBorder", "popupPurchasePanel" }, { "ShopController.itemImage", "popupPurchasePanel" },
            { "ShopController.itemRankNameText", "popupPurchasePanel" }, { "ShopController.itemNameText", "popupPurchasePanel" },
            { "ShopController.itemDescText", "popupPurchasePanel" }, { "ShopController.itemQuantityText", "popupPurchasePanel" },
            { "ShopController.itemPriceText", "popupPurchasePanel" }, { "ShopController.itemOfferQuantityText", "popupPurchasePanel" },
            { "ShopController.addQuantityButtonGroup", "popupPurchasePanel" }, { "ShopController.minusQuantityButtonGroup", "popupPurchasePanel" },
            { "ShopController.purchaseButtonGroup", "popupPurchasePanel" }, { "ShopController.purchaseButtonText", "popupPurchasePanel" },
            { "ShopController.shardIconRoot", "popupPurchasePanel" }, { "ShopController.gemIconRoot", "popupPurchasePanel" },
            { "ShopController.infoButtonRoot", "popupPurchasePanel" }, { "ShopController.statRoots[]", "popupPurchasePanel" },
            { "ShopController.statNameTexts[]", "popupPurchasePanel/statRoots[]" }, { "ShopController.statValueTexts[]", "popupPurchasePanel/statRoots[]" },
            { "ShopController.statImages[]", "popupPurchasePanel/statRoots[]" },
            { "LandExploreMapController.campExploreGemCostText", "landExploreMapPanel/campButtonRoot" },
            // The mana forge shows and hides each badge through its text's parent.
            { "ManaForgeController.manaChargeTierBadgeText", "forgePanel/manaCoreDetailsRoot" }, { "ManaForgeController.manaActiveTierBadgeText", "forgePanel/manaCoreDetailsRoot" },
            { "ManaForgeController.manaColorBadgeText", "forgePanel/manaCoreDetailsRoot" },
            // Texts inside what the code shows and hides: the upload modal, a board's panel, the raid's buttons, a slot's equipment effects.
            { "DesktopQrLoginImporter.statusText", "importModal" },
            { "ValorLeaderboardController.selfNode", "leaderboardRoot" }, { "ValorLeaderboardController.totalRewardText", "leaderboardRoot" },
            { "AirdropLeaderboardController.selfNode", "leaderboardRoot" }, { "AirdropLeaderboardController.totalRewardText", "leaderboardRoot" },
            { "WildHuntLeaderboardController.selfNode", "leaderboardRoot" }, { "HunterLeaderboardController.selfNode", "leaderboardRoot" },
            { "ArenaLeaderboardController.selfNode", "leaderboardRoot" }, { "DojoChallengeLeaderboardController.selfNode", "leaderboardRoot" },
            { "WildExploreLeaderboardController.selfNode", "leaderboardRoot" },
            { "BossRaidDetailView.battleButtonText", "battleButton" }, { "BossRaidDetailView.endedButtonText", "endedButton" },
            { "AxieSelectedController.primalCoreFactorTexts[]", "primalCoreEffectRoots[]" }, { "AxieSelectedController.manaCoreFactorTexts[]", "manaCoreEffectRoots[]" },
            { "AxieSelectedController.enchantFactorText", "enchantRoot" },
            // The primal forge's core details in the panel that it shows and hides; each action's texts in the buttons it toggles,
            // all inside the manage buttons that it hides after a salvage.
            { "PrimalForgeController.rankBorderImage", "forgePanel/primalDetailsPanel" }, { "PrimalForgeController.primalImage", "forgePanel/primalDetailsPanel" },
            { "PrimalForgeController.primalNameText", "forgePanel/primalDetailsPanel" }, { "PrimalForgeController.primalGradeText", "forgePanel/primalDetailsPanel" },
            { "PrimalForgeController.primalCoreEffectRoots[]", "forgePanel/primalDetailsPanel" }, { "PrimalForgeController.enchantRoot", "forgePanel/primalDetailsPanel" },
            { "PrimalForgeController.effectTypeImages[]", "forgePanel/primalDetailsPanel/primalCoreEffectRoots[]" },
            { "PrimalForgeController.primalCoreFactorTexts[]", "forgePanel/primalDetailsPanel/primalCoreEffectRoots[]" },
            { "PrimalForgeController.enchantTypeImage", "forgePanel/primalDetailsPanel/enchantRoot" }, { "PrimalForgeController.enchantFactorText", "forgePanel/primalDetailsPanel/enchantRoot" },
            { "PrimalForgeController.upgradeButtonRoot", "forgePanel/manageButtonRoot" }, { "PrimalForgeController.resetButtons", "forgePanel/manageButtonRoot" },
            { "PrimalForgeController.salvageButtons", "forgePanel/manageButtonRoot" }, { "PrimalForgeController.salvageAllButtons", "forgePanel/manageButtonRoot" },
            { "PrimalForgeController.salvageXButton", "forgePanel/manageButtonRoot" },
            { "PrimalForgeController.upgradeQuantityText", "forgePanel/manageButtonRoot/upgradeButtonRoot" }, { "PrimalForgeController.upgradeCostText", "forgePanel/manageButtonRoot/upgradeButtonRoot" },
            { "PrimalForgeController.resetReturnText", "forgePanel/manageButtonRoot/resetButtons" }, { "PrimalForgeController.salvageReturnText", "forgePanel/manageButtonRoot/salvageButtons" },
            { "PrimalForgeController.salvageAllActionText", "forgePanel/manageButtonRoot/salvageAllButtons" }, { "PrimalForgeController.salvageAllReturnText", "forgePanel/manageButtonRoot/salvageAllButtons" },
            { "PrimalForgeController.salvageXPrimalDustText", "forgePanel/manageButtonRoot/salvageXButton" }, { "PrimalForgeController.salvageXPrimeCrystalText", "forgePanel/manageButtonRoot/salvageXButton" },
            { "PrimalForgeController.salvageXPrimeCrystalImage", "forgePanel/manageButtonRoot/salvageXButton" },
        };

        // What a panel controller keeps outside its first panel, on the scene's face: the badges of the lobby's buttons, popups.
        private static readonly HashSet<string> OnFace = new HashSet<string>
        {
            "QuestController.questNotificationRoot", "DailyLoginController.dailyLoginNotificationRoot", "SeasonRewardController.seasonRewardNotificationRoot",
            // The shop's purchase popup, which the season panel opens too.
            "ShopController.popupPurchasePanel",
            // The dojo battle's results, shown beside the end panel (not inside the wild hunt's victory and defeat panels).
            "AxieBattleUIController.victoryChallengeRootPanel", "AxieBattleUIController.victoryMasterSelectPanel", "AxieBattleUIController.victoryDojoPanel",
            "AxieBattleUIController.victoryDojoAxpPanel", "AxieBattleUIController.victoryDojoExitButton", "AxieBattleUIController.defeatDojoPanel",
        };

        // Panels whose names do not say so (the root a controller shows and hides), and objects named ...Panel that are only
        // content inside the panel: field -> whether it is a panel.
        private static readonly Dictionary<string, bool> PanelFields = new Dictionary<string, bool>
        {
            { "EditTeamController.editTeamRoot", true }, { "EditTeamController.axieSelectionRootPanel", false },
            { "PrimalCoreSelectController.primalCoreSelectRoot", true }, { "MetaSelectController.metaSelectRoot", true },
            { "ManaCoreSelectController.manaCoreSelectRoot", true }, { "SkillSelectController.skillSelectRoot", true },
            { "TeamSelectController.teamSelectRoot", true }, { "ArenaArmoryController.arenaArmoryRoot", true },
            // The map's camp button, made before the cost text that sits on it.
            { "LandExploreMapController.campButtonRoot", true },
            { "AxieSettingController.settingRootObject", true }, { "SkillIndexController.skillIndexRoot", true },
            { "EnlistAxieController.axieCraftSelectionRootPanel", false },
        };

        // A field that points at one particular object of a type the scene holds more than once: field -> index of that object.
        // SameIndex: the one at the owner's own index (the second input controller drives the second player).
        private const int SameIndex = -1;
        private static readonly Dictionary<string, int> Pick = new Dictionary<string, int>
        {
            { "BattleState.player1", 0 },
            { "BattleState.player2", 1 },
            { "AxieBattleInputController.player", SameIndex },
            { "PlayerState.inputController", SameIndex },
            { "AxieBattleUIController.primaryInputController", 0 },
        };

        // Values a scene file sets on its objects: "Type.field" (each object of the type) or "Type#n.field" (the nth, from 1);
        // a Func<object> makes the value when the scene is built.
        // The battle's second player is the AI, which plays by the axies' configs (the first plays so in auto-battle).
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>
        {
            { "AxieBattleInputController.aiType", AIType.Hard },
            { "AxieBattleInputController#2.isAuto", true },
            // Seconds the end screen counts down before an auto-retry starts the next battle.
            { "AxieBattleController.defaultRetryDuration", 5f },
            // The dojo challenge list is made when the player opens it: no gym selected yet.
            { "DojoChallengeController.selectedGymRef", null },
            // The lobby's tips, shown a number of times unless the settings hide them.
            { "TipsController.tipsKey", "LOBBY_TIPS" },
            // The boss raid's artwork for each boss the server offers (made when the scene is built).
            { "BossRaidController.bossVisuals", (Func<object>)(() => new[] { new BossRaidVisualMapping { bossKey = "ancient-golem",
                lobbyIcon = Resources.Load<Sprite>("BossIcons/ancient-golem"), detailArtwork = Resources.Load<Sprite>("BossArts/ancient-golem") } }) },
        };

        // The settings popup's toggles (AxieSettingController.settingButtonControllers, in order) as the scene file sets them: the
        // PlayerPrefs key, whether it is on by default, and the scene object's method its afterToggleEvent calls (null: none).
        private static readonly object[][] SettingToggles =
        {
            new object[] { "STARTERAXIE", true, null },
            new object[] { "FASTMODE", false, "SpeedController.Reload" },
            new object[] { "HIDE_TIPS", false, "TipsController.RefreshTips" },
        };

        private const int DefaultArrayLength = 3;
        private const int PartCount = 6;
        private const int MaxDepth = 8;

        private static bool s_PersistentMade;
        private static string s_FirstScene;

        // Forgets the persistent objects (a new boot makes them again in its first scene).
        public static void Reset()
        {
            s_PersistentMade = false;
            s_FirstScene = null;
        }

        // EngineHost.SceneLoader: builds the named scene. Awake/OnEnable run once this returns, as after a scene file loads.
        // The Craft Lab tool (first scene CraftLab) is a build of MainMenu and the Craft Lab: the sign-in's "Lobby" is the Craft Lab.
        public static void Load(string sceneName)
        {
            s_FirstScene = s_FirstScene ?? sceneName;
            new SceneBuild(sceneName == Lobby && s_FirstScene == CraftLab ? CraftLab : sceneName).Build();
        }

        private sealed class SceneBuild
        {
            private readonly string m_Name;
            private GameObject m_Root;
            private readonly Dictionary<Type, List<Component>> m_Objects = new Dictionary<Type, List<Component>>();
            private readonly Dictionary<string, GameObject> m_Prefabs = new Dictionary<string, GameObject>();
            private readonly List<Component> m_ToFill = new List<Component>();
            // Filling a plain [Serializable] class: its asset and script references are the data's own (set by the code), only UI is made.
            private bool m_InData;

            public SceneBuild(string name)
            {
                m_Name = name;
            }

            public void Build()
            {
                AxieDatabaseHelper databaseHelper = null;
                if (!s_PersistentMade)
                {
                    s_PersistentMade = true;
                    foreach (Type type in Persistent)
                    {
                        // Roots of their own, as DontDestroyOnLoad needs.
                        Component singleton = new GameObject(type.Name).AddComponent(type);
                        databaseHelper = singleton as AxieDatabaseHelper ?? databaseHelper;
                        m_ToFill.Add(singleton);
                    }
                }
                m_Root = new GameObject(m_Name);
                new GameObject("EventSystem").AddComponent<EventSystem>();
                Type[] roots;
                if (!Roots.TryGetValue(m_Name, out roots))
                {
                    Debug.LogWarning("The start has no scene named '" + m_Name + "'; it is left empty.");
                    roots = new Type[0];
                }
                foreach (Type type in roots)
                {
                    AddSceneObject(type);
                }
                // Components added while filling are queued too, so every game component gets its fields.
                for (int i = 0; i < m_ToFill.Count; i++)
                {
                    Fill(m_ToFill[i], m_ToFill[i], 0);
                }
                SetValues();
                if (m_Name == Battle)
                {
                    BuildBoard();
                    BuildSkillButtons();
                }
                SetUpSettingToggles();
                if (databaseHelper != null)
                {
                    SetUpDatabase(databaseHelper.database);
                }
            }

            // The settings popup's toggles (SettingToggles): keys, defaults and what each calls after a toggle.
            private void SetUpSettingToggles()
            {
                List<Component> settings;
                if (!m_Objects.TryGetValue(typeof(AxieSettingController), out settings))
                {
                    return;
                }
                List<AxieSettingButtonController> toggles = ((AxieSettingController)settings[0]).settingButtonControllers;
                for (int i = 0; i < toggles.Count && i < SettingToggles.Length; i++)
                {
                    toggles[i].key = (string)SettingToggles[i][0];
                    toggles[i].defaultToTrue = (bool)SettingToggles[i][1];
                    string call = (string)SettingToggles[i][2];
                    if (call != null)
                    {
                        Component target = SceneObject(Game.GetType(call.Substring(0, call.IndexOf('.'))), null);
                        MethodInfo method = target.GetType().GetMethod(call.Substring(call.IndexOf('.') + 1), Type.EmptyTypes);
                        toggles[i].afterToggleEvent.AddListener(() => method.Invoke(target, null));
                    }
                }
            }

            // The values the scene file gives its objects (Values).
            private void SetValues()
            {
                foreach (KeyValuePair<string, object> entry in Values)
                {
                    int dot = entry.Key.IndexOf('.');
                    string[] typeAndIndex = entry.Key.Substring(0, dot).Split('#');
                    List<Component> list;
                    if (!m_Objects.TryGetValue(Game.GetType(typeAndIndex[0]), out list))
                    {
                        continue;
                    }
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (typeAndIndex.Length == 1 || int.Parse(typeAndIndex[1]) == i + 1)
                        {
                            Func<object> make = entry.Value as Func<object>;
                            list[i].GetType().GetField(entry.Key.Substring(dot + 1)).SetValue(list[i], make != null ? make() : entry.Value);
                        }
                    }
                }
            }

            // The scene's object of a type: one GameObject under the scene root, named by the type (and its index when there are more).
            private Component AddSceneObject(Type type)
            {
                List<Component> list;
                if (!m_Objects.TryGetValue(type, out list))
                {
                    list = new List<Component>();
                    m_Objects[type] = list;
                }
                string name = list.Count == 0 ? type.Name : type.Name + (list.Count + 1);
                if (list.Count == 1 && list[0].gameObject.name == type.Name)
                {
                    list[0].gameObject.name = type.Name + "1";
                    name = type.Name + "2";
                }
                GameObject go = NewChild(m_Root, name);
                Component component = go.AddComponent(type);
                list.Add(component);
                m_ToFill.Add(component);
                return component;
            }

            private Component SceneObject(Type type, string pickKey, Component owner = null)
            {
                List<Component> list;
                if (!m_Objects.TryGetValue(type, out list) || list.Count == 0)
                {
                    return AddSceneObject(type);
                }
                int index;
                if (pickKey != null && Pick.TryGetValue(pickKey, out index))
                {
                    List<Component> owners;
                    if (index == SameIndex && owner != null && m_Objects.TryGetValue(owner.GetType(), out owners))
                    {
                        index = owners.IndexOf(owner);
                    }
                    if (index >= 0 && index < list.Count)
                    {
                        return list[index];
                    }
                }
                return list[0];
            }

            // A UI object: under a canvas every object has a RectTransform.
            private static GameObject NewChild(GameObject parent, string name)
            {
                GameObject go = new GameObject(name);
                go.AddComponent<RectTransform>();
                if (parent != null)
                {
                    go.transform.SetParent(parent.transform, false);
                }
                return go;
            }

            // ---- The filler: Unity's deserialization of a component's fields, guessed from the field types ----

            // owner: the component whose object gets the created children; null inside an asset (a ScriptableObject), which holds no scene objects.
            private void Fill(object target, Component owner, int depth)
            {
                bool inPrefab = owner != null && owner.gameObject.scene.handle == 0;
                bool wasInData = m_InData;
                m_InData = !(target is UnityEngine.Object);
                // Panels first, so that the UI inside them can be put there.
                List<FieldInfo> fields = new List<FieldInfo>(SerializedFields(target.GetType()));
                List<FieldInfo> ordered = fields.FindAll(IsPanelField);
                ordered.AddRange(fields.FindAll(f => !IsPanelField(f)));
                foreach (FieldInfo field in ordered)
                {
                    object current = field.GetValue(target);
                    object value = MakeValue(field, field.FieldType, current, owner, field.Name, depth, inPrefab, false);
                    if (!ReferenceEquals(value, current))
                    {
                        field.SetValue(target, value);
                    }
                }
                m_InData = wasInData;
            }

            private static bool IsPanelField(FieldInfo field)
            {
                return field.FieldType == typeof(GameObject) && IsPanel(field.DeclaringType.Name + "." + field.Name);
            }

            private static IEnumerable<FieldInfo> SerializedFields(Type type)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        if (field.IsInitOnly || field.IsNotSerialized)
                        {
                            continue;
                        }
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                        {
                            yield return field;
                        }
                    }
                }
            }

            private object MakeValue(FieldInfo field, Type type, object current, Component owner, string name, int depth, bool inPrefab, bool inCollection)
            {
                string key = field.DeclaringType.Name + "." + field.Name;
                if (type == typeof(string))
                {
                    return current ?? "";
                }
                if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    if (current is UnityEngine.Object existing && existing != null || LeftEmpty.Contains(key))
                    {
                        return current;
                    }
                    return MakeObject(field, key, type, owner, name, depth, inPrefab, inCollection);
                }
                if (type.IsArray)
                {
                    Type element = type.GetElementType();
                    Array array = current as Array;
                    int length;
                    bool listed = TryLength(key, out length);
                    if (type.GetArrayRank() != 1 || array != null && array.Length > 0 && (!listed || array.Length == length))
                    {
                        return current;
                    }
                    if (element == typeof(string) && field.Name.IndexOf("filter", StringComparison.OrdinalIgnoreCase) >= 0 && !listed)
                    {
                        return FilterTexts(field.Name);
                    }
                    if (!listed)
                    {
                        length = typeof(GameObject) == element || typeof(Component).IsAssignableFrom(element) ? DefaultArrayLength : 0;
                    }
                    Array made = Array.CreateInstance(element, length);
                    for (int i = 0; i < length; i++)
                    {
                        made.SetValue(array != null && i < array.Length ? array.GetValue(i) : MakeValue(field, element, null, owner, name + "[" + i + "]", depth, inPrefab, true), i);
                    }
                    return made;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (current != null)
                    {
                        return current;
                    }
                    Type element = type.GetGenericArguments()[0];
                    IList list = (IList)Activator.CreateInstance(type);
                    int length;
                    if (TryLength(key, out length) && (typeof(GameObject) == element || typeof(Component).IsAssignableFrom(element)))
                    {
                        for (int i = 0; i < length; i++)
                        {
                            list.Add(MakeValue(field, element, null, owner, name + "[" + i + "]", depth, inPrefab, true));
                        }
                    }
                    return list;
                }
                if (IsSerializableClass(type))
                {
                    if (current == null)
                    {
                        current = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                            ? Activator.CreateInstance(type, true)
                            : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                    }
                    if (depth < MaxDepth && type.Assembly == Game)
                    {
                        Fill(current, owner, depth + 1);
                    }
                    return current;
                }
                return current;
            }

            // The table, then the owner type's entry ("Type.*"), then one slot per body part for fields named part... (an axie has 6).
            private static bool TryLength(string key, out int length)
            {
                if (ArrayLengths.TryGetValue(key, out length) || ArrayLengths.TryGetValue(key.Substring(0, key.IndexOf('.') + 1) + "*", out length))
                {
                    return true;
                }
                length = PartCount;
                return key.Substring(key.IndexOf('.') + 1).StartsWith("part", StringComparison.Ordinal);
            }

            private static bool IsSerializableClass(Type type)
            {
                return type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type.IsSerializable
                    && !typeof(Delegate).IsAssignableFrom(type)
                    && (!type.IsGenericType || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type));
            }

            private UnityEngine.Object MakeObject(FieldInfo field, string key, Type type, Component owner, string name, int depth, bool inPrefab, bool inCollection)
            {
                if (depth >= MaxDepth || m_InData && (typeof(ScriptableObject).IsAssignableFrom(type) || type.Assembly == Game))
                {
                    return null;
                }
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    if (type.IsAbstract)
                    {
                        return null;
                    }
                    ScriptableObject asset = ScriptableObject.CreateInstance(type);
                    if (type.Assembly == Game)
                    {
                        Fill(asset, null, depth + 1);
                    }
                    return asset;
                }
                if (owner == null)
                {
                    return null;
                }
                bool prefab = IsPrefabField(field);
                if (type == typeof(GameObject))
                {
                    if (prefab)
                    {
                        return MakePrefab(field.DeclaringType.Name + "." + name, name, null);
                    }
                    if (OwnRoot.Contains(key))
                    {
                        return owner.gameObject;
                    }
                    // The object that UI named under it (UnderNamed) was put in before its own field came.
                    GameObject parent = ParentFor(owner, name);
                    Transform madeBefore = parent.transform.Find(name);
                    GameObject go = madeBefore != null ? madeBefore.gameObject : NewChild(parent, name);
                    AddExtras(key, go);
                    // A scene controller's panels start hidden: the code shows them when wanted.
                    if (!inCollection && IsPanel(key) && m_Objects.ContainsKey(owner.GetType()) || StartHidden.Contains(key))
                    {
                        go.SetActive(false);
                    }
                    return go;
                }
                if (!typeof(Component).IsAssignableFrom(type))
                {
                    return null;
                }
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    return NewChild(ParentFor(owner, name), name).transform;
                }
                if (type.Assembly == Game)
                {
                    if (prefab)
                    {
                        return MakePrefab(field.DeclaringType.Name + "." + name, name, type).GetComponent(type);
                    }
                    if (IsShared(type) && !inCollection)
                    {
                        if (IsOtherScenes(type))
                        {
                            return null;
                        }
                        return inPrefab ? null : SceneObject(type, key, owner);
                    }
                    GameObject go = NewChild(ParentFor(owner, name), name);
                    Component own = go.AddComponent(type);
                    Fill(own, own, depth + 1);
                    return own;
                }
                // An engine component the owner's own object carries (a gem's Rigidbody2D) is the one meant.
                Component onOwner = owner.GetComponent(type);
                if (onOwner != null && !inCollection)
                {
                    return onOwner;
                }
                Type concrete = Concrete(type);
                if (concrete == null)
                {
                    return null;
                }
                GameObject holder = NewChild(ParentFor(owner, name), name);
                Component component = holder.AddComponent(concrete);
                SetUpStandIn(component);
                AddExtras(key, component is ScrollRect scrollRect ? scrollRect.content.gameObject : holder);
                return component;
            }

            private static void AddExtras(string key, GameObject go)
            {
                Type[] extras;
                if (ExtraComponents.TryGetValue(key, out extras))
                {
                    foreach (Type type in extras)
                    {
                        go.AddComponent(type);
                    }
                }
                KeyValuePair<string, Type> child;
                if (NamedChildren.TryGetValue(key, out child))
                {
                    NewChild(go, child.Key).AddComponent(child.Value);
                }
            }

            private static bool IsPrefabField(FieldInfo field)
            {
                string fieldName = field.Name;
                return PrefabComponents.ContainsKey(field.DeclaringType.Name + "." + fieldName)
                    || fieldName.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0
                    || fieldName.IndexOf("Template", StringComparison.OrdinalIgnoreCase) >= 0;
            }

            // A root controller of other scenes only: a field here naming it stays empty, as a scene cannot point into another.
            private bool IsOtherScenes(Type type)
            {
                if (InMoreScenes.Contains(type) || Roots.TryGetValue(m_Name, out Type[] mine) && Array.IndexOf(mine, type) >= 0)
                {
                    return false;
                }
                foreach (Type[] roots in Roots.Values)
                {
                    if (Array.IndexOf(roots, type) >= 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            // The scene's one object of the type (its root controllers, and panel controllers), rather than the owner's own part.
            private bool IsShared(Type type)
            {
                Type[] roots;
                if (Roots.TryGetValue(m_Name, out roots) && Array.IndexOf(roots, type) >= 0)
                {
                    return true;
                }
                return type.Name.EndsWith("Controller", StringComparison.Ordinal)
                    && !type.Name.EndsWith("NodeController", StringComparison.Ordinal)
                    && !OwnTypes.Contains(type);
            }

            // A UI field goes under the child UnderNamed names, or under its owner's panel when the panel's name starts the field's name (errorText under errorPanel).
            // Otherwise a panel controller's UI (and its other panels) goes in its first panel; a root controller's stays on the scene's face.
            private GameObject ParentFor(Component owner, string fieldName)
            {
                string under;
                int bracket = fieldName.IndexOf('[');
                // An array's entries ("field[]" -> "child[]"): each under the child of its own index.
                if (UnderNamed.TryGetValue(owner.GetType().Name + "." + fieldName, out under)
                    || bracket > 0 && UnderNamed.TryGetValue(owner.GetType().Name + "." + fieldName.Substring(0, bracket) + "[]", out under))
                {
                    under = bracket > 0 ? under.Replace("[]", fieldName.Substring(bracket)) : under;
                    // Not made yet: the last name in the path, under the object that the rest names (the owner when it names none).
                    Transform named = owner.transform.Find(under);
                    int slash = under.LastIndexOf('/');
                    Transform above = slash > 0 ? owner.transform.Find(under.Substring(0, slash)) : null;
                    return named != null ? named.gameObject : above != null ? NewChild(above.gameObject, under.Substring(slash + 1)) : NewChild(owner.gameObject, under);
                }
                if (OnFace.Contains(owner.GetType().Name + "." + fieldName))
                {
                    return owner.gameObject;
                }
                int bestLength = 0;
                GameObject best = Stemmed(owner.gameObject, fieldName, ref bestLength) ?? owner.gameObject;
                GameObject firstPanel = null;
                foreach (Transform child in owner.transform)
                {
                    if (firstPanel == null && IsPanel(owner.GetType().Name + "." + child.name))
                    {
                        firstPanel = child.gameObject;
                    }
                }
                Type[] roots;
                if (bestLength == 0 && firstPanel != null && m_Objects.ContainsKey(owner.GetType())
                    && !(Roots.TryGetValue(m_Name, out roots) && Array.IndexOf(roots, owner.GetType()) >= 0))
                {
                    return Stemmed(firstPanel, fieldName, ref bestLength) ?? firstPanel;
                }
                return best;
            }

            // The child whose name's stem starts the field's name (the longest), or null. A plain object (a GameObject field) holds the
            // UI named after it too (mailboxAlarmText under mailboxAlarm); an entry of an array, only the UI of its own index (itemQuantityText[0] under itemRoot[0]).
            private static GameObject Stemmed(GameObject parent, string fieldName, ref int bestLength)
            {
                GameObject best = null;
                foreach (Transform child in parent.transform)
                {
                    string name = child.name;
                    int bracket = name.IndexOf('[');
                    if (bracket > 0)
                    {
                        if (!fieldName.EndsWith(name.Substring(bracket), StringComparison.Ordinal))
                        {
                            continue;
                        }
                        name = name.Substring(0, bracket);
                    }
                    string stem = PanelStem(name) ?? (child.GetComponents<Component>().Length == 1 && fieldName.Length > name.Length
                        && char.IsUpper(fieldName[name.Length]) ? name : null);
                    if (stem != null && stem.Length > bestLength && fieldName.StartsWith(stem, StringComparison.Ordinal) && fieldName != child.name)
                    {
                        best = child.gameObject;
                        bestLength = stem.Length;
                    }
                }
                return best;
            }

            // A field's object is a panel when its name says so, unless PanelFields says otherwise.
            private static bool IsPanel(string key)
            {
                bool panel;
                return PanelFields.TryGetValue(key, out panel) ? panel : IsPanelName(key.Substring(key.IndexOf('.') + 1));
            }

            private static bool IsPanelName(string name)
            {
                return name.EndsWith("Panel", StringComparison.Ordinal) || name.EndsWith("Popup", StringComparison.Ordinal) || name.EndsWith("Modal", StringComparison.Ordinal);
            }

            private static string PanelStem(string name)
            {
                foreach (string suffix in new[] { "Panel", "Popup", "Modal", "Root" })
                {
                    if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                    {
                        return name.Substring(0, name.Length - suffix.Length);
                    }
                }
                return null;
            }

            // A prefab: a template outside the scene carrying the components the code takes from its clones, filled like a scene object.
            private GameObject MakePrefab(string key, string name, Type componentType)
            {
                GameObject prefab;
                if (m_Prefabs.TryGetValue(key, out prefab))
                {
                    return prefab;
                }
                prefab = EngineHost.CreatePrefab(name);
                prefab.AddComponent<RectTransform>();
                m_Prefabs[key] = prefab;
                KeyValuePair<string, Type>[] children;
                if (PrefabChildren.TryGetValue(key, out children))
                {
                    foreach (KeyValuePair<string, Type> child in children)
                    {
                        // "Parent/Child": under a child listed before it.
                        int slash = child.Key.LastIndexOf('/');
                        GameObject made = slash < 0 ? NewChild(prefab, child.Key) : NewChild(prefab.transform.Find(child.Key.Substring(0, slash)).gameObject, child.Key.Substring(slash + 1));
                        if (child.Value != null)
                        {
                            made.AddComponent(child.Value);
                        }
                    }
                }
                Type[] components;
                int index = key.IndexOf('[');
                if (!PrefabComponents.TryGetValue(index < 0 ? key : key.Substring(0, index), out components))
                {
                    components = componentType != null ? new[] { componentType } : new Type[0];
                }
                foreach (Type type in components)
                {
                    Component component = prefab.GetComponent(type) ?? prefab.AddComponent(type);
                    if (type.Assembly == Game)
                    {
                        Fill(component, component, 1);
                    }
                }
                return prefab;
            }

            private static Type Concrete(Type type)
            {
                if (!type.IsAbstract)
                {
                    return type;
                }
                if (type == typeof(TMP_Text))
                {
                    return typeof(TextMeshProUGUI);
                }
                if (typeof(Graphic).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(Image)))
                {
                    return typeof(Image);
                }
                if (type.IsAssignableFrom(typeof(BoxCollider2D)))
                {
                    return typeof(BoxCollider2D);
                }
                if (typeof(LayoutGroup).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(VerticalLayoutGroup)))
                {
                    return typeof(VerticalLayoutGroup);
                }
                return null;
            }

            private static void SetUpStandIn(Component component)
            {
                if (component is ScrollRect scrollRect)
                {
                    GameObject viewport = NewChild(scrollRect.gameObject, "Viewport");
                    GameObject content = NewChild(viewport, "Content");
                    scrollRect.viewport = (RectTransform)viewport.transform;
                    // As large as the screen, so that a virtualized list shows the rows a player would scroll through.
                    scrollRect.viewport.sizeDelta = new Vector2(Screen.width, Screen.height);
                    scrollRect.content = (RectTransform)content.transform;
                }
            }

            // A filter's choices: first "All" (index 0 filters nothing, as the code reads it), then the classes for a class filter.
            private static string[] FilterTexts(string fieldName)
            {
                List<string> texts = new List<string> { "All" };
                if (fieldName.IndexOf("class", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    foreach (AxieClass axieClass in Enum.GetValues(typeof(AxieClass)))
                    {
                        if (axieClass != AxieClass.None)
                        {
                            texts.Add(axieClass.ToString());
                        }
                    }
                }
                return texts.ToArray();
            }

            // ---- The game database asset ----

            // What the AxieDatabase asset holds that the server does not send: its configured values (the per-level tables and the
            // category lists) from AxieDatabase.json beside the game's assembly, an AxieBase per class (the reference that the
            // server's base stats are copied onto), and a part gem (no picture) per class.
            private static void SetUpDatabase(AxieDatabase database)
            {
                if (database == null)
                {
                    return;
                }
                string file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(AxieDatabase).Assembly.Location), "AxieDatabase.json");
                string json = System.IO.File.ReadAllText(file);
                JsonUtility.FromJsonOverwrite(json, database);
                foreach (AxieClass axieClass in Enum.GetValues(typeof(AxieClass)))
                {
                    if (axieClass != AxieClass.None)
                    {
                        AxieBase axieBase = ScriptableObject.CreateInstance<AxieBase>();
                        axieBase.name = axieClass.ToString();
                        axieBase.axieClass = axieClass;
                        database.axieBaseList.Add(axieBase);
                    }
                    database.partGemClasses.Add(axieClass);
                    database.partGemSprites.Add(null);
                }
                // Each filter's values beside its texts (unless the data file gives them): "All" with None, then the members of the value's enum.
                foreach (FieldInfo valueField in typeof(AxieDatabase).GetFields())
                {
                    FieldInfo textField = valueField.Name.EndsWith("FilterValue", StringComparison.Ordinal)
                        ? typeof(AxieDatabase).GetField(valueField.Name.Substring(0, valueField.Name.Length - "Value".Length) + "Text") : null;
                    if (textField == null || !valueField.FieldType.IsArray || json.Contains("\"" + valueField.Name + "\""))
                    {
                        continue;
                    }
                    Type element = valueField.FieldType.GetElementType();
                    List<string> texts = new List<string> { "All" };
                    List<object> values = new List<object> { element == typeof(string) ? "" : Activator.CreateInstance(element) };
                    if (element.IsEnum && Enum.IsDefined(element, "None"))
                    {
                        values[0] = Enum.Parse(element, "None");
                        foreach (object member in Enum.GetValues(element))
                        {
                            if (!member.Equals(values[0]))
                            {
                                texts.Add(member.ToString());
                                values.Add(member);
                            }
                        }
                    }
                    Array valueArray = Array.CreateInstance(element, values.Count);
                    for (int i = 0; i < values.Count; i++)
                    {
                        valueArray.SetValue(values[i], i);
                    }
                    textField.SetValue(database, texts.ToArray());
                    valueField.SetValue(database, valueArray);
                }
            }

            // ---- The battle board ----

            // The board's floor, which the falling gems land on, and gem prefabs of each colour (a 1-wide cell, a little narrower so
            // that neighbours in a row do not touch). The gems are the board's children at local (x, y), and the camera maps screen
            // points to world points one to one, so "tap x y" taps the gem at column x, row y of a board at the origin.
            private void BuildBoard()
            {
                BoardState board = (BoardState)SceneObject(typeof(BoardState), null);
                GameObject floor = new GameObject("BoardFloor");
                floor.transform.SetParent(m_Root.transform, false);
                floor.transform.position = board.transform.position + new Vector3((board.xCount - 1) / 2f, -1f, 0f);
                floor.AddComponent<BoxCollider2D>().size = new Vector2(board.xCount, 1f);
                AxieGemType[] colours = { AxieGemType.Moon, AxieGemType.Star, AxieGemType.Sun, AxieGemType.Power };
                for (int i = 0; i < board.gemPrefabs.Length; i++)
                {
                    SetUpGem(board.gemPrefabs[i], colours[i % colours.Length]);
                }
                SetUpGem(board.specialGemPrefabs, AxieGemType.Rainbow);
            }

            // The skill buttons of the first player's axies: each casts its own axie's skill, or shows its info.
            private void BuildSkillButtons()
            {
                BattleState battle = (BattleState)SceneObject(typeof(BattleState), null);
                List<Component> buttons = m_Objects[typeof(SkillCastController)];
                for (int i = 0; i < buttons.Count; i++)
                {
                    ((SkillCastController)buttons[i]).axieState = battle.player1.axies[i];
                }
            }

            private static void SetUpGem(GameObject prefab, AxieGemType colour)
            {
                if (prefab == null)
                {
                    return;
                }
                prefab.name = colour + "Gem";
                prefab.GetComponent<GemState>().gemObject.gemType = colour;
                prefab.GetComponent<BoxCollider2D>().size = new Vector2(0.9f, 1f);
            }
        }
    }
}
