/*
 * Keeps one player's side of a battle: a pooled health and shield, three resource counters, combat
 * factors averaged over the axies, and per-match statistics, with text and particle effects
 * spawned at scene anchors. Setup fills the axie slots by index through AddAxies, then the skill,
 * config, primal core, meta and mana core setters, before InitializeAxies turns the slot stats
 * into player totals. Incoming attacks go through CalculateReceiveDamage, CalculateDefenseNegation
 * and ReceiveCalculatedDamage in that order. The last of these credits damage statistics to the
 * opposing PlayerState found through battleController and starts the end of the game when health
 * reaches zero. Resource changes re-check which skills are ready, and ConvertToStateData copies
 * the summary into a serializable header.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using DarkTonic.MasterAudio;
using Random = UnityEngine.Random;
using System.Linq;
using System.Globalization;

/// <summary>
/// One player's side in a battle. The lists axies, primalCores and metas and the arrays charRoots
/// and skillRoots are all read by the same slot index, so their order must match.
/// </summary>
public class PlayerState : MonoBehaviour {
	/// <summary>
	/// Max health as computed by InitializeAxies. SetMaxHealthFactor scales from this value rather
	/// than from maxHealth, so repeated factors do not compound on max health.
	/// </summary>
	public int originalMaxHealth = 1;
	public int maxHealth = 1;
	public int totalDamagePower = 1;
	/// <summary>
	/// Shield cap, set to half of maxHealth rounded. GainShield clamps to it.
	/// </summary>
	public int maxShield = 1;
	public int currentHealth = 1;
	public int currentShield = 1;
	/// <summary>
	/// Average defense factor of the counted axies. CalculateDefenseNegation multiplies incoming
	/// damage by it.
	/// </summary>
	public float totalDefenseFactor = 1;
	/// <summary>
	/// Three counters that line up with BoardModifier.gemModifiers[0..2] and resourceRoots[0..2].
	/// </summary>
	public int[] resources = new int[3];
	/// <summary>
	/// Makes ApplyManaCoreStartEffects do its work once after each SetManaCores call. It is kept
	/// out of serialization.
	/// </summary>
	[NonSerialized]
	private bool manaCoreStartEffectsApplied;

	public GameObject characterPrefab;
	public AxieBattleController battleController;
	public GameObject defTextEffect;
	public GameObject missTextEffect;
	public GameObject critTextEffect;
	public GameObject critTextNoShakeEffect;
	public GameObject skillCastEffect;
	public GameObject damageTextEffect;
	public GameObject damageTextNoShakeEffect;
	public GameObject hitEffect;
	public GameObject healTextEffect;
	public GameObject healEffect;
	public GameObject shieldTextEffect;
	public GameObject shieldEffect;
	public GameObject gainTextEffect;

	public GameObject critRoot;
	public GameObject playerRoot;
	public GameObject defRoot;
	/// <summary>
	/// Read in parallel with axies when hit effects spawn, so slot i's hasAxie decides whether
	/// charRoots[i] gets an effect.
	/// </summary>
	public GameObject[] charRoots;
	public GameObject[] resourceRoots;
	/// <summary>
	/// Indexed by axie slot in InitiateSkillCast to place the cast effect.
	/// </summary>
	public GameObject[] skillRoots;

	public AxieBattleInputController inputController;
	public List<AxieState> axies;
	public List<PrimalCore> primalCores;
	public List<Meta> metas;
	public List<ModeBaseObj> gameModes;

	public int playerIndex;
	public string playerName;
	/// <summary>
	/// These three factors are averages written by InitializeAxies. Dodge defends in
	/// CalculateReceiveDamage.
	/// </summary>
	public float totalDodgeFactor;
	public float totalAccuracyFactor;
	public float totalCriticalFactor;
	/// <summary>
	/// Match statistics copied into PlayerStateHeader. Damage, crit and lifesteal figures are
	/// credited by the opponent's ReceiveCalculatedDamage, while dodges are credited to the player
	/// who dodged.
	/// </summary>
	public int playerComboStreak = 0;
	public int playerDamage = 0;
	public int bossRaidEffectiveDamage = 0;
	public int playerHeal = 0;
	public int playerShield = 0;
	public int playerMatchStar = 0;
	public int playerMatchSun = 0;
	public int playerMatchMoon = 0;
	public int playerMatchPower = 0;
	public int playerUseSkill = 0;
	public int playerLifesteal = 0;
	public int playerBreakShield = 0;
	public int playerCrit = 0;
	public int playerDodge = 0;
	public int playerHighestDamage = 0;
	public int playerHighestHeal = 0;
	public int playerHighestShield = 0;
	public int playerHighestLifesteal = 0;
	public int playerPlantCount = 0;
	public int playerReptileCount = 0;
	public int playerDuskCount = 0;
	public int playerAquaticCount = 0;
	public int playerBirdCount = 0;
	public int playerDawnCount = 0;
	public int playerBeastCount = 0;
	public int playerBugCount = 0;
	public int playerMechCount = 0;

	public void SetGameModes(List<ModeBaseObj> gameModes) {
		this.gameModes = gameModes;
	}

	/// <summary>
	/// Entry i of the comma-separated string goes to slot i. Extra entries and null slots are
	/// skipped, and an empty entry leaves that slot's config as it was. For example, "a,,c" with
	/// three slots sets slot 0 to "a", keeps slot 1 and sets slot 2 to "c".
	/// </summary>
	public void SetConfigs(string configString) {
		if (!string.IsNullOrEmpty(configString) && axies != null) {
			string[] configStrings = configString.Split(",");
			for(int i = 0; i < configStrings.Length && i < axies.Count; i++) {
				if (axies[i] == null) {
					continue;
				}

				if (!string.IsNullOrEmpty(configStrings[i])) {
					string configCode = configStrings[i];
					axies[i].config = configCode;
				}
			}
		}
	}

	/// <summary>
	/// Pairs each slot's PrimalCore component with list entry i and only links it to the axie when
	/// that entry is non-null, so a null or missing entry clears the axie's primal core. The loop
	/// stops at the shorter of axies and primalCores.
	/// </summary>
	public void SetPrimalCores(List<PrimalCoreObj> primalCoreList) {
		if (axies == null || primalCores == null) {
			return;
		}

		int count = Mathf.Min(axies.Count, primalCores.Count);
		for (int i = 0; i < count; i++) {
			PrimalCoreObj primalCoreObj = primalCoreList != null && i < primalCoreList.Count
				? primalCoreList[i]
				: null;

			if (primalCores[i] != null) {
				primalCores[i].primalCoreObj = primalCoreObj;
			}

			if (axies[i] != null && axies[i].axie != null) {
				axies[i].axie.primalCore = primalCoreObj != null ? primalCores[i] : null;
			}
		}
	}

	/// <summary>
	/// Same pairing as SetPrimalCores. A missing or null MetaObj unlinks the Meta component from
	/// that slot's axie.
	/// </summary>
	public void SetMetas(List<MetaObj> metaList) {
		if (axies == null || metas == null) {
			return;
		}

		int count = Mathf.Min(axies.Count, metas.Count);
		for (int i = 0; i < count; i++) {
			MetaObj metaObj = metaList != null && i < metaList.Count
				? metaList[i]
				: null;

			if (metas[i] != null) {
				metas[i].metaObj = metaObj;
			}

			if (axies[i] != null && axies[i].axie != null) {
				axies[i].axie.meta = metaObj != null ? metas[i] : null;
			}
		}
	}

	/// <summary>
	/// Clearing the flag first lets ApplyManaCoreStartEffects run again for the newly assigned
	/// cores. Slots beyond the list's length get a null mana core.
	/// </summary>
	public void SetManaCores(List<ManaCoreObj> manaCoreList) {
		manaCoreStartEffectsApplied = false;

		for (int i = 0; i < axies.Count; i++) {
			ManaCoreObj manaCoreObj = manaCoreList != null && i < manaCoreList.Count
				? manaCoreList[i]
				: null;

			if (axies[i] != null && axies[i].axie != null) {
				axies[i].axie.manaCore = manaCoreObj;
			}
		}
	}

	/// <summary>
	/// Merges every slot's start-of-battle resource gain into one BoardModifier and queues a single
	/// immediate GainResourcesEvent, so the gains show as one event instead of one per axie.
	/// </summary>
	public void ApplyManaCoreStartEffects() {
		if (manaCoreStartEffectsApplied) {
			return;
		}

		// The flag is set before the early returns, so a lineup with no start gains is not scanned
		// again.
		manaCoreStartEffectsApplied = true;

		BoardModifier totalGainBoardModifier = new BoardModifier();
		foreach(AxieState axieState in axies) {
			if (axieState == null || axieState.axie == null || axieState.axie.manaCore == null) {
				continue;
			}

			BoardModifier gainBoardModifier = axieState.axie.manaCore.GetStartResourceGain();
			if (gainBoardModifier.HasValues()) {
				totalGainBoardModifier.MergeModifier(gainBoardModifier);
			}
		}

		if (!totalGainBoardModifier.HasValues()) {
			return;
		}

		// The opponent is the target when battle state exists. Otherwise the event targets this
		// player.
		PlayerState targetPlayer = this;
		if (battleController != null && battleController.battleState != null) {
			BattleState battleState = battleController.battleState;
			targetPlayer = battleState.player1 == this ? battleState.player2 : battleState.player1;
		}

		BattleActionResult result = new BattleActionResult();
		result.shouldTrigger = false;
		result.sourcePlayer = this;
		result.targetPlayer = targetPlayer;
		result.gainResources = totalGainBoardModifier;

		BattleEventHelper.EnqueueImmediateEvent(new GainResourcesEvent(result, false));
	}

	/// <summary>
	/// Takes health as a fraction of maxHealth and floors it. For example, 0.5 × 101 = 50.5 gives
	/// 50.
	/// </summary>
	public void SetCurrentHealth(float healthPercentage) {
		currentHealth = Mathf.FloorToInt(healthPercentage * maxHealth);
	}

	/// <summary>
	/// Detaches the Axie from every slot but keeps the AxieState objects and their hasAxie flags.
	/// </summary>
	public void RemoveAxies() {
		foreach (AxieState axieState in axies) {
			axieState.axie = null;
		}
	}

	/// <summary>
	/// Adds one to the counter for the axie's class. Any class not listed changes nothing. AddAxies
	/// calls this for each axie it assigns, so calling AddAxies again adds to the counts.
	/// </summary>
	public void CountAxieClass(Axie axie) {
		if (axie == null || axie.axieBase == null)
			return;

		switch (axie.axieBase.axieClass) {
			case AxieClass.Plant: playerPlantCount++; break;
			case AxieClass.Reptile: playerReptileCount++; break;
			case AxieClass.Dusk: playerDuskCount++; break;
			case AxieClass.Aquatic: playerAquaticCount++; break;
			case AxieClass.Bird: playerBirdCount++; break;
			case AxieClass.Dawn: playerDawnCount++; break;
			case AxieClass.Beast: playerBeastCount++; break;
			case AxieClass.Bug: playerBugCount++; break;
			case AxieClass.Mech: playerMechCount++; break;
		}
	}

	/// <summary>
	/// Slot i takes axieList[i]. hasAxie becomes true only for a present, non-null entry, and most
	/// later loops check hasAxie before touching a slot.
	/// </summary>
	public void AddAxies(List<Axie> axieList) {
		if (axies == null) {
			return;
		}

		for(int i = 0; i < axies.Count; i++) {
			AxieState axieState = axies[i];
			if (axieState == null) {
				continue;
			}

			if (axieList != null && i < axieList.Count && axieList[i] != null) {
				Axie axie = axieList[i];
				axieState.axie = axie;
				axieState.hasAxie = true;
				CountAxieClass(axie);
			} else {
				axieState.hasAxie = false;
			}
		}
	}

	/// <summary>
	/// Takes every part skill of every linked axie off cooldown. CooldownSkill below does the
	/// reverse.
	/// </summary>
	public void ResetSkill() {
		foreach(AxieState axieState in axies) {
			if (axieState == null || axieState.axie == null) continue;
			foreach(Part part in axieState.axie.parts) {
				part.axieSkill.onCooldown = false;
			}
		}
	}

	public void CooldownSkill()
    {
		foreach (AxieState axieState in axies) {
			if (axieState == null || axieState.axie == null) continue;
			foreach (Part part in axieState.axie.parts) {
				part.axieSkill.onCooldown = true;
			}
		}
	}

	/// <summary>
	/// A null string becomes three "null" codes, which Axie.SetSkill receives as literal text.
	/// Entries beyond the slot count are ignored.
	/// </summary>
	public void SetSkills(string skillsString) {
		if (axies != null) {
			string[] skillStrings;
			if (skillsString != null) {
				skillStrings = skillsString.Split(",");
			}
			else {
				skillStrings = "null,null,null".Split(",");
			}
			for (int i = 0; i < skillStrings.Length && i < axies.Count; i++) {
				if (axies[i] == null)
					continue;

				Axie axie = axies[i].axie;
				if (axie != null) {
					string skillCode = skillStrings[i];
					axie.SetSkill(skillCode);
				}
			}
		}
	}

	/// <summary>
	/// Only slots with an axie, a non-empty id and an axieBase are counted. Each counted slot gets
	/// a back-reference to this player and has its stats computed with the enemy's debuff
	/// modifiers. Health and damage are summed, while the four factors are averaged. For example,
	/// max health 300 and 200 gives maxHealth 500 and maxShield 250, and dodge 0.1 and 0.3 gives
	/// 0.2. With no counted axie, the float divisions by zero give NaN.
	/// </summary>
	public void InitializeAxies(StatModifier enemyDebuffModifiers) {
		if (axies != null) {
			int axieCount = 0;
			int totalHealth = 0;
			int totalDamagePower = 0;
			float totalDodgeFactor = 0;
			float totalAccuracyFactor = 0;
			float totalCriticalFactor = 0;
			float totalDefenseFactor = 0;

			foreach(AxieState axieState in axies) {
				if (axieState.axie != null && !axieState.axie.id.Equals("") && axieState.axie.axieBase != null) {
					axieState.playerState = this;
					axieState.CalculateStats(enemyDebuffModifiers);
					axieState.CalculateBattlePower();
					axieState.CalculateSkillRequirement();
					totalHealth += axieState.maxHealth;
					totalDamagePower += axieState.damagePower;
					totalDodgeFactor += axieState.dodgeFactor;
					totalAccuracyFactor += axieState.accuracyFactor;
					totalCriticalFactor += axieState.criticalFactor;
					totalDefenseFactor += axieState.defenseFactor;
					axieCount++;
				}
			}

			maxHealth = totalHealth;
			originalMaxHealth = maxHealth;
			maxShield = Mathf.RoundToInt(maxHealth * 0.5f);
			// A battle starts with full health and an empty shield.
			currentShield = 0;
			currentHealth = totalHealth;
			this.totalDamagePower = Mathf.RoundToInt(totalDamagePower);
			this.totalDodgeFactor = totalDodgeFactor / axieCount;
			this.totalAccuracyFactor = totalAccuracyFactor / axieCount;
			this.totalCriticalFactor = totalCriticalFactor / axieCount;
			this.totalDefenseFactor = totalDefenseFactor / axieCount;
		}
	}

	/// <summary>
	/// Each of the three gains is scaled by the Resourceful factor only when shouldMultiply is set
	/// and that mode is active, then rounded. Results of zero or less are skipped. For example, 3 ×
	/// 1.5 = 4.5 rounds to 4, because Mathf.RoundToInt sends .5 to the even integer.
	/// </summary>
	public void GainResources(BoardModifier boardModifier, bool shouldMultiply) {
		float multiply = 1;
		if (shouldMultiply && ModeHelper.HasMode(gameModes, ModeType.Resourceful)) {	
			multiply = ModeHelper.GetModeFactor(gameModes, ModeType.Resourceful);
		}

		int expected0 = Mathf.RoundToInt(boardModifier.gemModifiers[0] * multiply);
		if (expected0 > 0) {
			resources[0] = resources[0] + expected0;
			GameObject expectedResource0Text = Instantiate(gainTextEffect, resourceRoots[0].transform.position, resourceRoots[0].transform.rotation);
			expectedResource0Text.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("+" + expected0.ToString(CultureInfo.InvariantCulture));
		}

		int expected1 = Mathf.RoundToInt(boardModifier.gemModifiers[1] * multiply);
		if (expected1 > 0) {
			resources[1] = resources[1] + expected1;
			GameObject expectedResource1Text = Instantiate(gainTextEffect, resourceRoots[1].transform.position, resourceRoots[1].transform.rotation);
			expectedResource1Text.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("+" + expected1.ToString(CultureInfo.InvariantCulture));
		}

		int expected2 = Mathf.RoundToInt(boardModifier.gemModifiers[2] * multiply);
		if (expected2 > 0) {
			resources[2] = resources[2] + expected2;
			GameObject expectedResource2Text = Instantiate(gainTextEffect, resourceRoots[2].transform.position, resourceRoots[2].transform.rotation);
			expectedResource2Text.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("+" + expected2.ToString(CultureInfo.InvariantCulture));
		}

		// Readiness is checked against the new totals without recalculating requirements, unlike
		// RefreshSkillReady.
		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie) {
				axieState.CheckSkillReady(resources);
			}
		}
	}

	/// <summary>
	/// Rolls the outcome with the attacker's accuracy and crit against this player's averaged
	/// dodge, and only builds a result without applying it. Damage is scaled by damageModifier and
	/// rounded, and a crit then multiplies by 2.25 and rounds again. For example, 40 × 1.5 = 60,
	/// and a crit makes it 135.
	/// </summary>
	public BattleActionResult CalculateReceiveDamage(int damage, float sourceAccuracyFactor, float sourceCriticalFactor, float damageModifier) {
		BattleActionResult result = new BattleActionResult();

		int hitState = CalculateHit(sourceAccuracyFactor, sourceCriticalFactor, totalDodgeFactor);
		if (hitState > 0) { // Not Dodged
			int calculatedDamage = 0;
			int multipliedDamage = Mathf.RoundToInt(damageModifier * damage);

			if (hitState == 2) { // Critical Hit
				calculatedDamage = Mathf.RoundToInt(multipliedDamage * 2.25f);
				result.isCritical = true;
			} else {
				calculatedDamage = multipliedDamage;
			}

			result.attackDamage = calculatedDamage;
		} else {
			// A dodge still reports 1 as attack damage, alongside isDodged.
			result.attackDamage = 1;
			result.isDodged = true;
		}

		return result;
	}

	/// <summary>
	/// The defense share is totalDefenseFactor × (1 − defenseIgnored). Outside MetalArmor mode the
	/// negated amount is capped at the current shield. For example, damage 100 with defense 0.2 and
	/// half ignored gives 10, capped to 6 if the shield is 6.
	/// </summary>
	public int CalculateDefenseNegation(int damage, float defenseIgnored) {
		float damageAmount = Mathf.RoundToInt(damage);
		int defenseNegatedAmount = 0;
		float totalDefenseMultiplier = this.totalDefenseFactor * (1-defenseIgnored);

		if (ModeHelper.HasMode(gameModes, ModeType.MetalArmor)) {
			defenseNegatedAmount = Mathf.RoundToInt(damageAmount * totalDefenseMultiplier);
		}
		else {
			defenseNegatedAmount = Mathf.Clamp(Mathf.RoundToInt(damageAmount * totalDefenseMultiplier), 0, currentShield);
		}

		return defenseNegatedAmount;
	}

	/// <summary>
	/// Takes the negated amount off the damage, credits the attacker's statistics, then drains
	/// shield before health. Returns the health actually lost. For example, 50 damage with 10
	/// negated leaves 40; a shield of 15 absorbs 15, and 25 comes off health, which is also the
	/// return value.
	/// </summary>
	public int ReceiveCalculatedDamage(int finalDamage, bool isCritical, bool isDodged, int defenseNegatedAmount, bool isLifeSteal) {
		int remainingDamage = 0;

		if (defenseNegatedAmount > 0) {
			finalDamage -= defenseNegatedAmount;
		}

		if (!isDodged) { // Not Dodged
			if (isLifeSteal) {
				// The attacker is whichever battle player is not this one, so its totals and
				// highest values are updated here.
				if (battleController.battleState.player1 == this) {
					battleController.battleState.player2.playerLifesteal += finalDamage;

					if (finalDamage > battleController.battleState.player2.playerHighestLifesteal) {
						battleController.battleState.player2.playerHighestLifesteal = finalDamage;
					}
				}
				else if (battleController.battleState.player2 == this) {
					battleController.battleState.player1.playerLifesteal += finalDamage;

					if (finalDamage > battleController.battleState.player1.playerHighestLifesteal) {
						battleController.battleState.player1.playerHighestLifesteal = finalDamage;
					}
				}
			}
			else {
				if (battleController.battleState.player1 == this) {
					if (isCritical) {
						battleController.battleState.player2.playerCrit += 1;
					}

					battleController.battleState.player2.playerDamage += finalDamage;

					if (finalDamage > battleController.battleState.player2.playerHighestDamage) {
						battleController.battleState.player2.playerHighestDamage = finalDamage;
					}
				}
				else if (battleController.battleState.player2 == this) {
					battleController.battleState.player1.playerDamage += finalDamage;

					if (isCritical) {
						battleController.battleState.player1.playerCrit += 1;
					}

					if (finalDamage > battleController.battleState.player1.playerHighestDamage) {
						battleController.battleState.player1.playerHighestDamage = finalDamage;
					}
				}
			}

			// Damage the shield fully absorbs leaves remainingDamage at 0.
			if (currentShield >= finalDamage) { // blocked
				currentShield -= finalDamage;
			}
			else { // not blocked
				int damageToTakeHp = finalDamage - currentShield;
				currentShield = 0;
				if (currentHealth > damageToTakeHp) {
					remainingDamage = damageToTakeHp;
					currentHealth -= damageToTakeHp;
				}
				else {
					remainingDamage = currentHealth;
					currentHealth = 0;
				}
			}

			// In boss raids the opponent is credited only with damage that reached health, not
			// with shield damage.
			if (remainingDamage > 0 && AxieSessionHelper.IsBossRaid()) {
				PlayerState enemyPlayer = battleController.battleState.player1 == this ? battleController.battleState.player2 : battleController.battleState.player1;
				if (enemyPlayer != null) {
					enemyPlayer.bossRaidEffectiveDamage += remainingDamage;
				}
			}

			MasterAudio.PlaySoundAndForget("Attack");
			foreach (AxieState axieState in axies) {
				if (axieState.hasAxie && axieState.mixerController != null) {
					axieState.mixerController.PlayReceiveDamage();
				}
			}

			if (isCritical) {
				GameObject fxCritHit = Instantiate(AxieSessionHelper.GetShakeMode() ? critTextEffect : critTextNoShakeEffect, playerRoot.transform.position, playerRoot.transform.rotation);
				fxCritHit.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("CRIT!");
			}

			GameObject fxDamageText = Instantiate(AxieSessionHelper.GetShakeMode() ? damageTextEffect : damageTextNoShakeEffect, playerRoot.transform.position, playerRoot.transform.rotation);
			fxDamageText.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("-" + finalDamage.ToString(CultureInfo.InvariantCulture) + " HP");

			int count = 0;
			// Uses the same index as axies, so charRoots needs at least as many entries as there
			// are slots it visits.
			foreach (GameObject charRoot in charRoots) {
				if (axies[count].hasAxie) {
					Instantiate(hitEffect, charRoot.transform.position, charRoot.transform.rotation);
				}
				count++;
			}

			// Game Over
			if (currentHealth <= 0) {
				battleController.InitiateEndGame(this);
			}
		}
		else {
			// The dodge counts for the defender, which is this player.
			if (battleController.battleState.player1 == this) {
				battleController.battleState.player1.playerDodge += 1;
			}
			else if (battleController.battleState.player2 == this) {
				battleController.battleState.player2.playerDodge += 1;
			}

			GameObject fxMissText = Instantiate(missTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
			fxMissText.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("MISS!");
			
			foreach (AxieState axieState in axies) {
				if (axieState.hasAxie && axieState.mixerController != null) {
					axieState.mixerController.PlayEvade();
				}
			}
		}

		return remainingDamage;
	}

	/// <summary>
	/// Removes the voidFactor share of each resource, rounded, through ReduceResources, so the
	/// result is clamped at zero and skill readiness is refreshed. For example, 7 × 0.5 = 3.5
	/// rounds to 4.
	/// </summary>
	public void ManaVoid(float voidFactor) {
		BoardModifier boardModifier = new BoardModifier(Mathf.RoundToInt((float)resources[0] * voidFactor), Mathf.RoundToInt((float)resources[1] * voidFactor), Mathf.RoundToInt((float)resources[2] * voidFactor), 0);
		ReduceResources(boardModifier);

		GameObject fxDamageText = Instantiate(missTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
		fxDamageText.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("MANA VOID");
	}

	/// <summary>
	/// Reducing comes before gaining, and the gain is not scaled. The order matters because
	/// ReduceResources clamps at zero: with 2 held, reduce 5 and gain 3 leaves 3, whereas gaining
	/// first would leave 0.
	/// </summary>
	public void ManaSwap(BoardModifier gainBoardModifier, BoardModifier reduceBoardModifier) {
		ReduceResources(reduceBoardModifier);
		GainResources(gainBoardModifier, false);

		GameObject fxTextEffect = Instantiate(missTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
		fxTextEffect.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("MANA SWAP");
	}


	/// <summary>
	/// Max health is scaled from originalMaxHealth, but current health is scaled from its present
	/// value, so repeated calls compound only the current figure. Both have a floor of 2. For
	/// example, original 500 and current 300 at factor 0.8 give max 400, current 240 and maxShield
	/// 200. The shield is trimmed to the new cap.
	/// </summary>
	public void SetMaxHealthFactor(float maxHealthFactor) {
		int newMaxHealth = Mathf.Max(2, Mathf.RoundToInt(originalMaxHealth * maxHealthFactor));
		int newCurrentHealth = Mathf.Max(2, Mathf.RoundToInt(currentHealth * maxHealthFactor));
		int newMaxShield = Mathf.Max(1, Mathf.RoundToInt(newMaxHealth * 0.5f));
		int newCurrentShield = currentShield >= newMaxShield ? newMaxShield : currentShield;

		maxHealth = newMaxHealth;
		currentHealth = newCurrentHealth;
		maxShield = newMaxShield;
		currentShield = newCurrentShield;

		GameObject fxDamageText = Instantiate(missTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
		fxDamageText.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("MAX HEALTH REDUCED!");
	}

	/// <summary>
	/// Removes the rounded fraction of the current shield. For example, 25 × 0.5 = 12.5 rounds to
	/// 12, leaving 13. The text appears even when there was no shield.
	/// </summary>
	public void RemoveShield(float shieldFactor) {
		if (currentShield > 0) {
			int removedAmount = Mathf.RoundToInt(currentShield * shieldFactor);
			currentShield -= removedAmount;
		}

		GameObject fxDamageText = Instantiate(missTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
		fxDamageText.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("SHIELD REMOVED!");
	}

	/// <summary>
	/// Same arithmetic as RemoveShield, with different text.
	/// </summary>
	public void ReceiveShieldBreak(float shieldBreakFactor) {
		if (currentShield > 0) {
			int removedAmount = Mathf.RoundToInt(currentShield * shieldBreakFactor);
			currentShield -= removedAmount;
		}

		GameObject fxDamageText = Instantiate(missTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
		fxDamageText.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("SHIELD BROKEN!");
	}

	/// <summary>
	/// Draws CalculateHit 10,000 times with the given factors and counts the critical outcomes.
	/// Because the crit roll comes first, the count tends toward criticalFactor × 10,000.
	/// </summary>
	public void SimulateCritical(float accuracyFactor, float criticalFactor, float dodgeFactor) {
		int count = 0;
		for(var i = 0; i < 10000; i++) {
			var hitState = CalculateHit(accuracyFactor, criticalFactor, dodgeFactor);
			if (hitState == 2) {
				count++;
			}
		}
	}

	/// <summary>
	/// The crit roll is independent of dodge, so a crit is never missed. Otherwise the hit chance
	/// is 0.7 + accuracy − dodge, and above 1 the hit is certain. For example, accuracy 0.1 and
	/// dodge 0.2 give a 60% hit chance on non-crits.
	/// </summary>
	public int CalculateHit(float accuracyFactor, float criticalFactor, float dodgeFactor) {
		int status = 0; // 0 - miss; 1 - hit; 2 - critical
		float critRand = Random.Range(0f, 1f);

		if (critRand <= criticalFactor) {
			status = 2;
		}
		else {
			float accDodgeFactor = 0.7f + accuracyFactor - dodgeFactor;

			if (accDodgeFactor > 1) {
				status = 1;
			}
			else {
				float missRand = Random.Range(0f, 1f);
				
				if (missRand <= accDodgeFactor) {
					status = 1;
				}
			}
		}

		return status;
	}

	/// <summary>
	/// Health is clamped at maxHealth, but the text shows the requested amount, not the amount
	/// restored. Heal effects spawn on every charRoot, regardless of hasAxie.
	/// </summary>
	public void ReceiveHeal(int healAmount) {
		if (maxHealth - currentHealth > healAmount) {
			currentHealth += healAmount;	
		}
		else {
			currentHealth = maxHealth;
		}

		MasterAudio.PlaySoundAndForget("Heal");
		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie && axieState.mixerController != null) {
				axieState.mixerController.PlayGain();
			}
		}

		GameObject fx = Instantiate(healTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
		fx.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("+" + healAmount.ToString(CultureInfo.InvariantCulture) + " HP");

		foreach (GameObject charRoot in charRoots) {
			Instantiate(healEffect, charRoot.transform.position, charRoot.transform.rotation);
		}
	}

	/// <summary>
	/// The shield is clamped at maxShield, and the text shows the requested amount.
	/// </summary>
	public void GainShield(int shieldAmount) {
		if (currentShield + shieldAmount > maxShield) {
			currentShield = maxShield;
		}
		else {
			currentShield += shieldAmount;
		}

		MasterAudio.PlaySoundAndForget("Shield");
		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie && axieState.mixerController != null) {
				axieState.mixerController.PlayGain();
			}
		}

		GameObject fxShield = Instantiate(shieldTextEffect, playerRoot.transform.position, playerRoot.transform.rotation);
		fxShield.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("+(" + shieldAmount.ToString(CultureInfo.InvariantCulture) + ") HP");

		foreach (GameObject charRoot in charRoots) {
			Instantiate(shieldEffect, charRoot.transform.position, charRoot.transform.rotation);
		}
	}

	/// <summary>
	/// Amounts are used as given, with no mode multiplier, and each counter is clamped at zero. The
	/// text shows the requested amount. RefreshSkillReady then recalculates requirements as well as
	/// readiness.
	/// </summary>
	public void ReduceResources(BoardModifier boardModifier) {
		int expected0 = boardModifier.gemModifiers[0];
		if (expected0 > 0) {
			resources[0] = resources[0] - expected0;

			if (resources[0] < 0) {
				resources[0] = 0;
			}

			GameObject expectedResource0Text = Instantiate(gainTextEffect, resourceRoots[0].transform.position, resourceRoots[0].transform.rotation);
			expectedResource0Text.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("-" + expected0.ToString(CultureInfo.InvariantCulture));
		}

		int expected1 = boardModifier.gemModifiers[1];
		if (expected1 > 0) {
			resources[1] = resources[1] - expected1;

			if (resources[1] < 0) {
				resources[1] = 0;
			}

			GameObject expectedResource1Text = Instantiate(gainTextEffect, resourceRoots[1].transform.position, resourceRoots[1].transform.rotation);
			expectedResource1Text.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("-" + expected1.ToString(CultureInfo.InvariantCulture));
		}

		int expected2 = boardModifier.gemModifiers[2];
		if (expected2 > 0) {
			resources[2] = resources[2] - expected2;

			if (resources[2] < 0) {
				resources[2] = 0;
			}

			GameObject expectedResource2Text = Instantiate(gainTextEffect, resourceRoots[2].transform.position, resourceRoots[2].transform.rotation);
			expectedResource2Text.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>().GenerateText("-" + expected2.ToString(CultureInfo.InvariantCulture));
		}

		RefreshSkillReady();
	}

	/// <summary>
	/// Zeroes the counters without spawning effects or re-checking skill readiness.
	/// </summary>
	public void ResetResources() {
		for(int i = 0; i < resources.Length; i++) {
			resources[i] = 0;
		}
	}

	/// <summary>
	/// Merges the passive self-buffs of every linked axie into one StatModifier. The two methods
	/// below do the same for enemy debuffs and board modifiers.
	/// </summary>
	public StatModifier GetPassiveBuffModifiers() {
		StatModifier buffFactor = new StatModifier();

		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie) {
				buffFactor.MergeModifier(axieState.axie.GetPassiveBuffModifiers());
			}
		}

		return buffFactor;
	}

	public StatModifier GetPassiveEnemyDebuffModifiers() {
		StatModifier debuffFactor = new StatModifier();

		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie) {
				debuffFactor.MergeModifier(axieState.axie.GetPassiveEnemyDebuffModifiers());
			}
		}

		return debuffFactor;
	}

	public BoardModifier GetPassiveBoardModifiers() {
		BoardModifier boardModifier = new BoardModifier();

		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie) {
				boardModifier.MergeModifier(axieState.axie.GetPassiveBoardModifiers());
			}
		}

		return boardModifier;
	}

	/// <summary>
	/// Resets the per-axie cast counter that InitiateSkillCast increments.
	/// </summary>
	public void ResetSkillCastCount() {
		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie) {
				axieState.skillCastCount = 0;
			}
		}
	}

	/// <summary>
	/// Recalculates each linked axie's skill cost, then checks it against the current resources.
	/// </summary>
	public void RefreshSkillReady() {
		foreach (AxieState axieState in axies) {
			if (axieState.hasAxie) {
				axieState.RecalculateSkillRequirement();
				axieState.CheckSkillReady(resources);
			}
		}
	}

	/// <summary>
	/// Turns off input for the cast and queues the result as a BattleActionEvent. enableInputOnEnd
	/// turns input back on when that event finishes. The cast count goes up only after the result
	/// is computed, so the calculation sees the count from before this cast.
	/// </summary>
	public void InitiateSkillCast(AxieState axieState) {
		inputController.SetActive(false);

		for (int i = 0; i < axies.Count; i++) {
			// Finds the slot of the casting axie so the effect spawns at skillRoots for that same
			// index.
			if (axies[i].Equals(axieState)) {
				GameObject fxCastSkill = Instantiate(skillCastEffect, skillRoots[i].transform.position, skillRoots[i].transform.rotation);
			}
		}
		
		MasterAudio.PlaySoundAndForget("Magic");
		if (axieState.hasAxie && axieState.mixerController != null) {
			axieState.mixerController.PlaySkill();
		}

		var result = axieState.CalculateSkillCastResult(battleController.battleState.currentPlayer, battleController.battleState.targetPlayer, battleController.battleState.damageModifier);
		result.enableInputOnEnd = true;
		axieState.skillCastCount++;

		BattleActionEvent battleAction = new BattleActionEvent(result);
		BattleEventHelper.EnqueueEvent(battleAction);
	}

	/// <summary>
	/// Copies the summary and statistics into a serializable header. Current health, current shield
	/// and resources are not among the copied fields.
	/// </summary>
	public PlayerStateHeader ConvertToStateData() {
		PlayerStateHeader playerStateData = new PlayerStateHeader();

		List<AxieStateHeader> axieStates = new List<AxieStateHeader>();
		foreach(AxieState axieState in axies) {
			axieStates.Add(axieState.ConvertToStateData());
		}
		playerStateData.axies = axieStates;

		playerStateData.playerName = playerName;
		playerStateData.maxHealth = maxHealth;
		playerStateData.maxShield = maxShield;
		playerStateData.totalDodgeFactor = totalDodgeFactor;
		playerStateData.totalDefenseFactor = totalDefenseFactor;

		playerStateData.playerComboStreak = playerComboStreak;
		playerStateData.playerDamage = playerDamage;
		playerStateData.playerHeal = playerHeal;
		playerStateData.playerShield = playerShield;
		playerStateData.playerMatchMoon = playerMatchMoon;
		playerStateData.playerMatchStar = playerMatchStar;
		playerStateData.playerMatchSun = playerMatchSun;
		playerStateData.playerMatchPower = playerMatchPower;
		playerStateData.playerUseSkill = playerUseSkill;
		playerStateData.playerBreakShield = playerBreakShield;
		playerStateData.playerLifesteal = playerLifesteal;
		playerStateData.playerCrit = playerCrit;
		playerStateData.playerDodge = playerDodge;
		playerStateData.playerHighestDamage = playerHighestDamage;
		playerStateData.playerHighestHeal = playerHighestHeal;
		playerStateData.playerHighestShield = playerHighestShield;
		playerStateData.playerHighestLifesteal = playerHighestLifesteal;
		playerStateData.playerPlantCount = playerPlantCount;
		playerStateData.playerReptileCount = playerReptileCount;
		playerStateData.playerDuskCount = playerDuskCount;
		playerStateData.playerAquaticCount = playerAquaticCount;
		playerStateData.playerBirdCount = playerBirdCount;
		playerStateData.playerDawnCount = playerDawnCount;
		playerStateData.playerBeastCount = playerBeastCount;
		playerStateData.playerBugCount = playerBugCount;
		playerStateData.playerMechCount = playerMechCount;
		
		return playerStateData;
	}
}


/// <summary>
/// Serializable container for a fuller battle snapshot than the header, including current health,
/// shield, resources and the averaged factors.
/// </summary>
[Serializable]
public class PlayerStateData {
	public List<AxieStateData> axies;

	public int playerIndex;
	public string playerName;
	public int maxHealth;
	public int maxShield;
	public int currentHealth;
	public int currentShield;
	public float totalDodgeFactor;
	public float totalAccuracyFactor;
	public float totalCriticalFactor;
	public float totalDefenseFactor;
	public int[] resources;
}

/// <summary>
/// Filled field by field by ConvertToStateData, so a new statistic has to be added in both places.
/// </summary>
[Serializable]
public class PlayerStateHeader {
	public string playerName;
	public int maxHealth;
	public int maxShield;
	public float totalDodgeFactor;
	public float totalDefenseFactor;
	public List<AxieStateHeader> axies;
	public int playerComboStreak;
	public int playerDamage;
	public int playerHeal;
	public int playerShield;
	public int playerMatchStar;
	public int playerMatchSun;
	public int playerMatchMoon;
	public int playerMatchPower;
	public int playerUseSkill;
	public int playerLifesteal;
	public int playerBreakShield;
	public int playerCrit;
	public int playerDodge;
	public int playerHighestDamage;
	public int playerHighestHeal;
	public int playerHighestShield;
	public int playerHighestLifesteal;
	public int playerPlantCount;
	public int playerReptileCount;
	public int playerDuskCount;
	public int playerAquaticCount;
	public int playerBirdCount;
	public int playerDawnCount;
	public int playerBeastCount;
	public int playerBugCount;
	public int playerMechCount;
}

/// <summary>
/// Serializable record of a primal core's id, grade, effect type, factor and name.
/// </summary>
[Serializable]
public class PrimalCoreStateHeader {
	public string id;
	public int grade;
	public string primalEffectType;
	public float factor;
	public string primalCoreName;
}
