/*
 * Dims the screen around one button at a time to walk the player through a chain of lobby buttons
 * picked by a string key. StartGuidance turns the key into an array of GuidanceStep entries and
 * focuses the first one that resolves to an active target with a usable Button. Clicking the
 * target, or a step's completion predicate turning true (checked both in LateUpdate and in a
 * per-step coroutine), starts AdvanceToStep, which polls for the next target for up to ten
 * seconds. The overlay is four dark blocker rects around a hole plus four frame strips, re-laid
 * out every LateUpdate from the target's corners. StopGuidance resets all shared state and hides
 * the overlay, and it runs on every failure path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestGuidanceController : MonoBehaviour
{
    /// <summary>
    /// One entry in a guidance chain. The resolver is called each time the step is focused or
    /// polled rather than once up front, so a target that only appears after the previous click can
    /// still be found. IsComplete lets the chain move on without a click, and a step whose
    /// predicate is already true when reached is skipped by SkipCompletedSteps.
    /// </summary>
    private sealed class GuidanceStep
    {
        public readonly Func<RectTransform> ResolveTarget;
        /// <summary>
        /// Null means the step advances only when its target's button is clicked;
        /// IsCurrentStepComplete and StartCompletionWatch both ignore such steps.
        /// </summary>
        public readonly Func<bool> IsComplete;

        public GuidanceStep(Func<RectTransform> resolveTarget, Func<bool> isComplete = null)
        {
            ResolveTarget = resolveTarget;
            IsComplete = isComplete;
        }
    }

    /// <summary>
    /// Unscaled seconds AdvanceToStep keeps polling for the next focusable target before it stops
    /// guidance. At 60 frames per second that is roughly 600 polls.
    /// </summary>
    private const float StepResolveTimeout = 10f;
    /// <summary>
    /// Frames AdvanceToStep waits after an advance begins before its first lookup, so the screen
    /// opened by the previous click has had time to activate.
    /// </summary>
    private const int StepResolveInitialFrameDelay = 2;

    /// <summary>
    /// Source of nearly every target; each resolver null-checks it, so without a controller the
    /// steps resolve to null and guidance stops.
    /// </summary>
    public AxieLobbyController lobbyController;
    /// <summary>
    /// Overrides read only by ResolveSingleTarget, which runs only for keys without a built-in
    /// chain; the first binding whose key matches case-insensitively and has a target wins.
    /// </summary>
    public QuestGuidanceTargetBinding[] targetBindings;

    /// <summary>
    /// If these are left unassigned, EnsureOverlay builds them at runtime; if only overlayRoot is
    /// assigned, CacheOverlayRefs fills the missing ones by child name.
    /// </summary>
    public RectTransform overlayRoot;
    public RectTransform topBlocker;
    public RectTransform bottomBlocker;
    public RectTransform leftBlocker;
    public RectTransform rightBlocker;
    public RectTransform topFrame;
    public RectTransform bottomFrame;
    public RectTransform leftFrame;
    public RectTransform rightFrame;
    public Button closeButton;
    /// <summary>
    /// Margin in overlayRoot local units added on every side of the target's bounds; negative
    /// values are treated as zero in RefreshFocusLayout.
    /// </summary>
    public float focusPadding = 18f;
    /// <summary>
    /// Width of each highlight strip, drawn inside the padded hole; also clamped to zero or more.
    /// </summary>
    public float frameThickness = 7f;

    /// <summary>
    /// Buffer reused by GetWorldCorners on every refresh; it must hold exactly four entries.
    /// </summary>
    private readonly Vector3[] targetCorners = new Vector3[4];
    /// <summary>
    /// Non-null only while a step is focused. LateUpdate treats it as the signal that guidance is
    /// showing, and BeginAdvanceToStep clears it so layout and the vanished-target check pause
    /// during an advance.
    /// </summary>
    private RectTransform activeTarget;
    private Button activeTargetButton;
    /// <summary>
    /// Each coroutine handle is stopped before its coroutine is restarted, so at most one of each
    /// kind runs at a time.
    /// </summary>
    private Coroutine deferredRefreshCoroutine;
    private Coroutine advanceCoroutine;
    private Coroutine completionWatchCoroutine;
    private GuidanceStep[] activeGuidanceSteps;
    /// <summary>
    /// -1 means no guidance. SkipCompletedSteps may push it to the array length for a moment, just
    /// before StopGuidance resets it.
    /// </summary>
    private int activeGuidanceStepIndex = -1;
    /// <summary>
    /// True only around the SetActive(true) call in FocusCurrentStep. If activating the overlay is
    /// what first wakes this component, Awake sees the flag and does not hide the overlay it is
    /// being shown by.
    /// </summary>
    private bool isStartingGuidance;
    /// <summary>
    /// True from the start of AdvanceToStep until the next target is focused. It blocks clicks,
    /// LateUpdate and the completion watch from starting a second advance.
    /// </summary>
    private bool isAdvancingGuidance;

    /// <summary>
    /// Falls back to a scene search for the lobby controller, then builds or adopts the overlay,
    /// and hides it unless guidance is already showing.
    /// </summary>
    private void Awake()
    {
        if (lobbyController == null)
        {
            lobbyController = FindObjectOfType<AxieLobbyController>();
        }

        EnsureOverlay();
        if (!isStartingGuidance && activeTarget == null)
        {
            HideOverlay();
        }
    }

    /// <summary>
    /// After the component comes back, the hole is re-laid out at once and again over the next two
    /// frames, since the target may have moved while it was off.
    /// </summary>
    private void OnEnable()
    {
        if (activeTarget != null)
        {
            RefreshFocusLayout();
            QueueDeferredRefresh();
        }
    }

    /// <summary>
    /// Runs after other scripts' Update so the hole follows a target that moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (overlayRoot != null && overlayRoot.gameObject.activeSelf && activeTarget != null)
        {
            // Completion is checked before visibility, so a step whose target hides once its
            // condition is met advances instead of ending the whole guidance.
            if (!isAdvancingGuidance && IsCurrentStepComplete())
            {
                BeginAdvanceToStep(activeGuidanceStepIndex + 1);
                return;
            }

            // A target that left the hierarchy outside an advance, for example because its screen
            // closed, ends guidance rather than moving on.
            if (!isAdvancingGuidance && !activeTarget.gameObject.activeInHierarchy)
            {
                StopGuidance();
                return;
            }

            RefreshFocusLayout();
        }
    }

    public void SetLobbyController(AxieLobbyController controller)
    {
        lobbyController = controller;
    }

    /// <summary>
    /// Returns true only when a focusable first step was found this frame; unlike an advance, it
    /// does not wait. Keys without a built-in chain fall back to a one-step chain from
    /// ResolveSingleTarget.
    /// </summary>
    public bool StartGuidance(string ctaTarget)
    {
        EnsureOverlay();
        // Clears any previous chain first so its click listener, coroutines and index cannot leak
        // into the new one.
        StopGuidance();

        activeGuidanceSteps = ResolveGuidanceSteps(ctaTarget);
        if (activeGuidanceSteps == null || activeGuidanceSteps.Length == 0)
        {
            StopGuidance();
            return false;
        }

        activeGuidanceStepIndex = 0;
        // On failure FocusCurrentStep has already called StopGuidance, so nothing else needs
        // undoing here.
        if (!FocusCurrentStep())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shared by StartGuidance and by AdvanceToStep once a target is found. It skips completed
    /// steps, resolves the target, and fails (stopping guidance) when the target is not focusable.
    /// The old listener is cleared before activeTarget changes, so the click handler is never left
    /// bound to a button that is no longer focused.
    /// </summary>
    private bool FocusCurrentStep()
    {
        if (!SkipCompletedSteps())
        {
            return false;
        }

        RectTransform target = ResolveCurrentStepTarget();
        if (!IsFocusableTarget(target))
        {
            StopGuidance();
            return false;
        }

        ClearTargetClickAdvance();
        activeTarget = target;
        // Moving the overlay to the last sibling makes it draw above, and catch clicks before, the
        // rest of its parent's children.
        overlayRoot.SetAsLastSibling();
        isStartingGuidance = true;
        overlayRoot.gameObject.SetActive(true);
        isStartingGuidance = false;
        // Forces layout so GetWorldCorners in the following refresh reads the target's current
        // rect rather than last frame's.
        Canvas.ForceUpdateCanvases();
        BindTargetClickAdvance(activeTarget);
        RefreshFocusLayout();
        QueueDeferredRefresh();
        // Only steps with a predicate get a watcher; StartCompletionWatch returns early for the
        // rest.
        StartCompletionWatch();
        return true;
    }

    /// <summary>
    /// Resets every piece of shared state and hides the overlay. It is also the close button's
    /// listener and can be called when nothing is active, because each teardown helper checks for
    /// null first.
    /// </summary>
    public void StopGuidance()
    {
        ClearTargetClickAdvance();
        activeTarget = null;
        activeGuidanceSteps = null;
        activeGuidanceStepIndex = -1;
        isAdvancingGuidance = false;
        StopCompletionWatch();
        StopAdvance();
        StopDeferredRefresh();
        HideOverlay();
    }

    private void HideOverlay()
    {
        if (overlayRoot != null)
        {
            overlayRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Maps a key to an ordered chain. Resolvers are lambdas, so every lookup waits until its step
    /// is reached. The first step is always a lobby button and later steps reach into
    /// sub-controllers, each guarded so a missing link yields null. Keys that match neither switch
    /// get a single-step chain from ResolveSingleTarget, or null.
    /// </summary>
    private GuidanceStep[] ResolveGuidanceSteps(string ctaTarget)
    {
        if (string.IsNullOrEmpty(ctaTarget))
        {
            return null;
        }

        switch (ctaTarget)
        {
            // Both steps lack predicates, so each one advances only by a click on its target.
            case "wild_hunt":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.wildHuntButton : null),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.axieStageSelectController == null)
                        {
                            return null;
                        }
                        return GetRect(lobbyController.axieStageSelectController.battleButtonCanvasGroup);
                    });

            // Built from Step calls because the chest-tab step has a predicate: if that tab is
            // already selected when the step is reached, it is skipped, and if it becomes selected
            // while focused, the chain moves on.
            case "inventory_chest":
                return Steps(
                    Step(() => GetRect(lobbyController != null ? lobbyController.inventoryButton : null)),
                    Step(
                        () =>
                        {
                            if (lobbyController == null || lobbyController.inventoryController == null)
                            {
                                return null;
                            }
                            return lobbyController.inventoryController.GetGuidanceChestTabTarget();
                        },
                        () =>
                        {
                            return lobbyController != null
                                && lobbyController.inventoryController != null
                                && lobbyController.inventoryController.IsGuidanceChestTabSelected();
                        }),
                    Step(
                        () =>
                        {
                            if (lobbyController == null || lobbyController.inventoryController == null)
                            {
                                return null;
                            }
                            return lobbyController.inventoryController.GetGuidancePrimalChestItemTarget();
                        }),
                    Step(
                        () =>
                        {
                            if (lobbyController == null || lobbyController.inventoryController == null)
                            {
                                return null;
                            }
                            return lobbyController.inventoryController.GetGuidanceOpenChestButtonTarget();
                        }));
        }

        switch (ctaTarget)
        {
            case "laboratory":
            case "laboratory_autobattle":
                // Second step searches the lobby hierarchy by name rather than through a
                // controller field; see FindNamedRect for how duplicates and inactive matches are
                // handled.
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.laboratoryButton : null),
                    () => FindNamedRect("ButtonLabResearch"),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.labResearchController == null)
                        {
                            return null;
                        }
                        return GetRect(lobbyController.labResearchController.authCharmActivateButtonGroup);
                    });

            case "train_skill":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.trainingButton : null),
                    () => FindNamedRect("ButtonSkillTraining"),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.partSelectController == null)
                        {
                            return null;
                        }
                        return lobbyController.partSelectController.GetGuidanceHornPartTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.partSelectController == null)
                        {
                            return null;
                        }
                        return lobbyController.partSelectController.GetGuidanceTrainButtonTarget();
                    });

            case "dojo":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.dojoButton : null),
                    () => FindNamedRect("ButtonChallengeDojo"));

            case "arena":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.arenaButton : null),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.arenaModeSelectController == null)
                        {
                            return null;
                        }
                        return GetRect(lobbyController.arenaModeSelectController.rankedBattleButtonGroup);
                    });

            case "primal_forge_upgrade":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.forgeButton : null),
                    () => FindNamedRect("ButtonPrimal"),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.primalForgeController == null)
                        {
                            return null;
                        }
                        return lobbyController.primalForgeController.GetGuidanceUpgradeablePrimalTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.primalForgeController == null)
                        {
                            return null;
                        }
                        return lobbyController.primalForgeController.GetGuidanceUpgradeButtonTarget();
                    });

            case "primal_forge_salvage":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.forgeButton : null),
                    () => FindNamedRect("ButtonPrimal"),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.primalForgeController == null)
                        {
                            return null;
                        }
                        return lobbyController.primalForgeController.GetGuidanceSalvageablePrimalTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.primalForgeController == null)
                        {
                            return null;
                        }
                        return lobbyController.primalForgeController.GetGuidanceSalvageButtonTarget();
                    });

            // Six click-driven steps that go into the equipment screen and back out through its
            // close, back and confirm targets, each guarded along the whole controller path.
            case "edit_team_equip_primal":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.teamButton : null),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.GetGuidanceFirstSelectedEquipmentTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null || lobbyController.editTeamController.axieEquipmentController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.axieEquipmentController.GetGuidancePrimalSlotTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null
                            || lobbyController.editTeamController == null
                            || lobbyController.editTeamController.axieEquipmentController == null
                            || lobbyController.editTeamController.axieEquipmentController.primalCoreSelectController == null)
                        {
                            return null;
                        }

                        return lobbyController.editTeamController.axieEquipmentController.primalCoreSelectController.GetGuidanceFirstEquippablePrimalTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null
                            || lobbyController.editTeamController == null
                            || lobbyController.editTeamController.axieEquipmentController == null
                            || lobbyController.editTeamController.axieEquipmentController.primalCoreSelectController == null)
                        {
                            return null;
                        }

                        return lobbyController.editTeamController.axieEquipmentController.primalCoreSelectController.GetGuidanceCloseTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null || lobbyController.editTeamController.axieEquipmentController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.axieEquipmentController.GetGuidanceBackTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.GetGuidanceConfirmTarget();
                    });

            case "edit_team_equip_meta":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.teamButton : null),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.GetGuidanceFirstSelectedEquipmentTargetWithCompatibleMeta();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null || lobbyController.editTeamController.axieEquipmentController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.axieEquipmentController.GetGuidanceMetaSlotTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null
                            || lobbyController.editTeamController == null
                            || lobbyController.editTeamController.axieEquipmentController == null
                            || lobbyController.editTeamController.axieEquipmentController.metaSelectController == null)
                        {
                            return null;
                        }

                        return lobbyController.editTeamController.axieEquipmentController.metaSelectController.GetGuidanceFirstEquippableMetaTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null
                            || lobbyController.editTeamController == null
                            || lobbyController.editTeamController.axieEquipmentController == null
                            || lobbyController.editTeamController.axieEquipmentController.metaSelectController == null)
                        {
                            return null;
                        }

                        return lobbyController.editTeamController.axieEquipmentController.metaSelectController.GetGuidanceCloseTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null || lobbyController.editTeamController.axieEquipmentController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.axieEquipmentController.GetGuidanceBackTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.editTeamController == null)
                        {
                            return null;
                        }
                        return lobbyController.editTeamController.GetGuidanceConfirmTarget();
                    });

            // The craft-tab step carries a predicate, so a forge that already opens on that tab
            // skips straight to the craftable-item step.
            case "meta_forge_craft":
                return Steps(
                    Step(() => GetRect(lobbyController != null ? lobbyController.forgeButton : null)),
                    Step(() => FindNamedRect("ButtonMeta")),
                    Step(
                        () =>
                        {
                            if (lobbyController == null || lobbyController.forgeController == null)
                            {
                                return null;
                            }
                            return lobbyController.forgeController.GetGuidanceCraftTabTarget();
                        },
                        () =>
                        {
                            return lobbyController != null
                                && lobbyController.forgeController != null
                                && lobbyController.forgeController.IsGuidanceCraftTabSelected();
                        }),
                    Step(
                        () =>
                        {
                            if (lobbyController == null || lobbyController.forgeController == null)
                            {
                                return null;
                            }
                            return lobbyController.forgeController.GetGuidanceCraftableMetaTargetForFirstTeamAxie();
                        }),
                    Step(
                        () =>
                        {
                            if (lobbyController == null || lobbyController.forgeController == null)
                            {
                                return null;
                            }
                            return lobbyController.forgeController.GetGuidanceCraftButtonTarget();
                        }));

            case "explore_scout":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.wildDiscoveryButton : null),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.landExploreController == null)
                        {
                            return null;
                        }
                        return lobbyController.landExploreController.GetGuidanceEmptyScoutSlotSelectTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null
                            || lobbyController.landExploreController == null
                            || lobbyController.landExploreController.landExploreAxieSelectController == null)
                        {
                            return null;
                        }
                        return lobbyController.landExploreController.landExploreAxieSelectController.GetGuidanceFirstIdleAxieSelectTarget();
                    },
                    () =>
                    {
                        if (lobbyController == null || lobbyController.landExploreController == null)
                        {
                            return null;
                        }
                        return lobbyController.landExploreController.GetGuidanceScoutButtonTarget();
                    });

            // The second step completes as soon as any confirmation popup is visible, even before
            // a click, and the third step then targets that popup's yes button.
            case "explore_speedup":
                return Steps(
                    Step(() => GetRect(lobbyController != null ? lobbyController.wildDiscoveryButton : null)),
                    Step(
                        () =>
                        {
                            if (lobbyController == null || lobbyController.landExploreController == null)
                            {
                                return null;
                            }
                            return lobbyController.landExploreController.GetGuidanceActiveSpeedScoutTarget();
                        },
                        () => IsSpeedUpConfirmationVisible()),
                    Step(
                        () => GetConfirmationYesTarget()));

            case "explore_harvest":
                return Steps(
                    () => GetRect(lobbyController != null ? lobbyController.wildDiscoveryButton : null),
                    () =>
                    {
                        if (lobbyController == null || lobbyController.landExploreController == null)
                        {
                            return null;
                        }
                        return lobbyController.landExploreController.GetGuidanceContinueOrExploreTarget();
                    });
        }

        // Fallback for keys with no built-in chain. The lambda captures the rect already found
        // here, so this step does not look it up again later.
        RectTransform singleTarget = ResolveSingleTarget(ctaTarget);
        return singleTarget != null ? Steps(() => singleTarget) : null;
    }

    /// <summary>
    /// A null resolver yields a null step, which Steps(GuidanceStep[]) then drops.
    /// </summary>
    private GuidanceStep Step(Func<RectTransform> resolver, Func<bool> isComplete = null)
    {
        return resolver == null ? null : new GuidanceStep(resolver, isComplete);
    }

    /// <summary>
    /// Builds click-only steps with no predicates. Null resolvers are dropped, so the chain can
    /// come out shorter; an array with only nulls gives an empty chain, which StartGuidance treats
    /// as failure.
    /// </summary>
    private GuidanceStep[] Steps(params Func<RectTransform>[] resolvers)
    {
        if (resolvers == null || resolvers.Length == 0)
        {
            return null;
        }

        List<GuidanceStep> steps = new List<GuidanceStep>();
        for (int i = 0; i < resolvers.Length; i++)
        {
            if (resolvers[i] != null)
            {
                steps.Add(new GuidanceStep(resolvers[i]));
            }
        }

        return steps.ToArray();
    }

    /// <summary>
    /// Keeps non-null steps in order. Lambdas passed directly pick the other overload, so this one
    /// is reached only through Step calls.
    /// </summary>
    private GuidanceStep[] Steps(params GuidanceStep[] stepParts)
    {
        if (stepParts == null || stepParts.Length == 0)
        {
            return null;
        }

        List<GuidanceStep> steps = new List<GuidanceStep>();
        for (int i = 0; i < stepParts.Length; i++)
        {
            if (stepParts[i] != null)
            {
                steps.Add(stepParts[i]);
            }
        }

        return steps.ToArray();
    }

    /// <summary>
    /// Moves the index past every consecutive step whose predicate is true right now. For a
    /// five-step chain at index 2 where step 2 is complete and step 3 is not, the index becomes 3.
    /// A null step or a step without a predicate halts the loop. Returns false, after stopping
    /// guidance, when the loop runs off the end.
    /// </summary>
    private bool SkipCompletedSteps()
    {
        while (activeGuidanceSteps != null
            && activeGuidanceStepIndex >= 0
            && activeGuidanceStepIndex < activeGuidanceSteps.Length
            && activeGuidanceSteps[activeGuidanceStepIndex] != null
            && activeGuidanceSteps[activeGuidanceStepIndex].IsComplete != null
            && activeGuidanceSteps[activeGuidanceStepIndex].IsComplete()
        )
        {
            activeGuidanceStepIndex++;
        }

        // A null array passes through as true; the caller's target lookup then returns null and
        // fails the focus check.
        if (activeGuidanceSteps == null || activeGuidanceStepIndex < activeGuidanceSteps.Length)
        {
            return true;
        }

        StopGuidance();
        return false;
    }

    /// <summary>
    /// Calls the current resolver fresh on every call, so repeated polls see targets that appeared
    /// since the last one.
    /// </summary>
    private RectTransform ResolveCurrentStepTarget()
    {
        if (activeGuidanceSteps == null
            || activeGuidanceStepIndex < 0
            || activeGuidanceStepIndex >= activeGuidanceSteps.Length
            || activeGuidanceSteps[activeGuidanceStepIndex] == null
            || activeGuidanceSteps[activeGuidanceStepIndex].ResolveTarget == null)
        {
            return null;
        }

        return activeGuidanceSteps[activeGuidanceStepIndex].ResolveTarget();
    }

    /// <summary>
    /// Tries the yes button of the explore screen's own confirmation, then the lobby's
    /// confirmation, then active children named "Button_Yes" and "ButtonYes" under the search root.
    /// Only objects active in the hierarchy are accepted, so a hidden dialog's button is passed
    /// over.
    /// </summary>
    private RectTransform GetConfirmationYesTarget()
    {
        RectTransform confirmationTarget;
        if (lobbyController != null
            && lobbyController.landExploreController != null
            && lobbyController.landExploreController.confirmationController != null)
        {
            confirmationTarget = lobbyController.landExploreController.confirmationController.GetGuidanceYesTarget();
            if (confirmationTarget != null && confirmationTarget.gameObject.activeInHierarchy)
            {
                return confirmationTarget;
            }
        }

        if (lobbyController != null
            && lobbyController.confirmationController != null)
        {
            confirmationTarget = lobbyController.confirmationController.GetGuidanceYesTarget();
            if (confirmationTarget != null && confirmationTarget.gameObject.activeInHierarchy)
            {
                return confirmationTarget;
            }
        }

        confirmationTarget = FindActiveNamedRect("Button_Yes");
        if (confirmationTarget != null)
        {
            return confirmationTarget;
        }

        return FindActiveNamedRect("ButtonYes");
    }

    /// <summary>
    /// Same search order as GetConfirmationYesTarget, ending with an active child named
    /// "PopupConfirmation" under the search root.
    /// </summary>
    private bool IsSpeedUpConfirmationVisible()
    {
        if (lobbyController != null
            && lobbyController.landExploreController != null
            && lobbyController.landExploreController.confirmationController != null
            && lobbyController.landExploreController.confirmationController.IsGuidanceVisible())
        {
            return true;
        }

        if (lobbyController != null
            && lobbyController.confirmationController != null
            && lobbyController.confirmationController.IsGuidanceVisible())
        {
            return true;
        }

        RectTransform confirmationPopup = FindActiveNamedRect("PopupConfirmation");
        return confirmationPopup != null && confirmationPopup.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Returns false for steps without a predicate, so click-only steps never complete through this
    /// check.
    /// </summary>
    private bool IsCurrentStepComplete()
    {
        if (activeGuidanceSteps == null
            || activeGuidanceStepIndex < 0
            || activeGuidanceStepIndex >= activeGuidanceSteps.Length
            || activeGuidanceSteps[activeGuidanceStepIndex] == null
            || activeGuidanceSteps[activeGuidanceStepIndex].IsComplete == null)
        {
            return false;
        }

        return activeGuidanceSteps[activeGuidanceStepIndex].IsComplete();
    }

    /// <summary>
    /// Inspector bindings are checked first; the built-in switch follows, and it matches keys with
    /// exact case. Some keys here, such as "edit_team", "explore" and "meta_forge", have no chain
    /// in ResolveGuidanceSteps and so get one-step guidance through this switch.
    /// </summary>
    private RectTransform ResolveSingleTarget(string ctaTarget)
    {
        if (string.IsNullOrEmpty(ctaTarget))
        {
            return null;
        }

        if (targetBindings != null)
        {
            for (int i = 0; i < targetBindings.Length; i++)
            {
                QuestGuidanceTargetBinding binding = targetBindings[i];
                // Bindings ignore case while the switches do not, so a key "Arena" can match a
                // binding for "arena" but not the built-in arena chain.
                if (binding != null && !string.IsNullOrEmpty(binding.ctaTarget) && binding.ctaTarget.Equals(ctaTarget, StringComparison.OrdinalIgnoreCase)
                    && binding.target != null)
                {
                    return binding.target;
                }
            }
        }

        if (lobbyController == null)
        {
            return null;
        }

        switch (ctaTarget)
        {
            case "atia_blessing":
                // Prefers the blessing root over the pray button when both are assigned.
                return GetRect(lobbyController.blessingButtonRoot != null ? lobbyController.blessingButtonRoot : lobbyController.prayButton);

            case "wild_hunt":
                return GetRect(lobbyController.wildHuntButton);

            case "inventory_chest":
                return GetRect(lobbyController.inventoryButton);

            case "laboratory":
                return GetRect(lobbyController.laboratoryButton);

            case "laboratory_autobattle":
                return GetRect(lobbyController.laboratoryButton);

            case "train_skill":
                return GetRect(lobbyController.trainingButton);

            case "dojo":
                return GetRect(lobbyController.dojoButton);

            case "primal_forge":
                return GetRect(lobbyController.forgeButton);

            case "primal_forge_upgrade":
                return GetRect(lobbyController.forgeButton);

            case "primal_forge_salvage":
                return GetRect(lobbyController.forgeButton);

            case "edit_team":
                return GetRect(lobbyController.teamButton);

            case "edit_team_equip_primal":
                return GetRect(lobbyController.teamButton);

            case "edit_team_equip_meta":
                return GetRect(lobbyController.teamButton);

            case "arena":
                return GetRect(lobbyController.arenaButton);

            case "explore":
                return GetRect(lobbyController.wildDiscoveryButton);

            case "explore_scout":
                return GetRect(lobbyController.wildDiscoveryButton);

            case "explore_speedup":
                return GetRect(lobbyController.wildDiscoveryButton);

            case "explore_harvest":
                return GetRect(lobbyController.wildDiscoveryButton);

            case "meta_forge":
                return GetRect(lobbyController.forgeButton);

            case "meta_forge_craft":
                return GetRect(lobbyController.forgeButton);
        }

        return null;
    }

    /// <summary>
    /// Two overloads let both GameObject and Component fields be passed; each returns null for a
    /// null input or an object with no RectTransform.
    /// </summary>
    private RectTransform GetRect(GameObject target)
    {
        return target != null ? target.GetComponent<RectTransform>() : null;
    }

    private RectTransform GetRect(Component target)
    {
        return target != null ? target.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Searches under the safe area, or under this object when there is none, and prefers an active
    /// match. If none is active, the first match in depth-first order is returned, which then fails
    /// IsFocusableTarget, so during an advance the poll simply retries until it activates or the
    /// timeout passes.
    /// </summary>
    private RectTransform FindNamedRect(string childName)
    {
        Transform searchRoot = lobbyController != null && lobbyController.safeArea != null
            ? lobbyController.safeArea
            : transform;

        Transform found = FindDeepChild(searchRoot, childName, true);
        if (found == null)
        {
            found = FindDeepChild(searchRoot, childName, false);
        }

        return found as RectTransform;
    }

    /// <summary>
    /// Accepts only matches active in the hierarchy; a name found only on inactive objects yields
    /// null.
    /// </summary>
    private RectTransform FindActiveNamedRect(string childName)
    {
        Transform searchRoot = lobbyController != null && lobbyController.safeArea != null
            ? lobbyController.safeArea
            : transform;

        return FindDeepChild(searchRoot, childName, true) as RectTransform;
    }

    /// <summary>
    /// A target counts only if it is active and has a usable Button on itself, on a descendant, or
    /// on an ancestor, since a click listener on that button is what advances most steps.
    /// </summary>
    private bool IsFocusableTarget(RectTransform target)
    {
        return target != null && target.gameObject.activeInHierarchy && FindButtonForTarget(target) != null;
    }

    /// <summary>
    /// Looks first on the target, then through its descendants (inactive ones are fetched but
    /// filtered out), then at the nearest Button on the target or above it. Every candidate must
    /// pass IsUsableButton.
    /// </summary>
    private Button FindButtonForTarget(RectTransform target)
    {
        if (target == null)
        {
            return null;
        }

        Button result = target.GetComponent<Button>();
        if (IsUsableButton(result))
        {
            return result;
        }

        Button[] childButtons = target.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < childButtons.Length; i++)
        {
            if (IsUsableButton(childButtons[i]))
            {
                return childButtons[i];
            }
        }

        result = target.GetComponentInParent<Button>();
        return IsUsableButton(result) ? result : null;
    }

    /// <summary>
    /// Only existence and activeInHierarchy are checked; the button's interactable state is not
    /// consulted.
    /// </summary>
    private bool IsUsableButton(Button button)
    {
        return button != null && button.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// The listener is removed before it is added, so binding the same button twice still leaves a
    /// single listener.
    /// </summary>
    private void BindTargetClickAdvance(RectTransform target)
    {
        ClearTargetClickAdvance();

        if (target == null)
        {
            return;
        }

        activeTargetButton = FindButtonForTarget(target);
        if (activeTargetButton != null)
        {
            activeTargetButton.onClick.RemoveListener(HandleTargetClicked);
            activeTargetButton.onClick.AddListener(HandleTargetClicked);
        }
    }

    private void ClearTargetClickAdvance()
    {
        if (activeTargetButton != null)
        {
            activeTargetButton.onClick.RemoveListener(HandleTargetClicked);
            activeTargetButton = null;
        }
    }

    /// <summary>
    /// Restarts the watcher for the current index, or leaves none running when the step has no
    /// predicate.
    /// </summary>
    private void StartCompletionWatch()
    {
        StopCompletionWatch();
        if (activeGuidanceSteps == null
            || activeGuidanceStepIndex < 0
            || activeGuidanceStepIndex >= activeGuidanceSteps.Length
            || activeGuidanceSteps[activeGuidanceStepIndex] == null
            || activeGuidanceSteps[activeGuidanceStepIndex].IsComplete == null)
        {
            return;
        }

        completionWatchCoroutine = StartCoroutine(WatchCurrentStepCompletion(activeGuidanceStepIndex));
    }

    /// <summary>
    /// Polls the predicate once per frame for as long as the watched index is current and no
    /// advance is running. It duplicates the LateUpdate check, and whichever one fires first wins
    /// because BeginAdvanceToStep ignores calls during an advance.
    /// </summary>
    private IEnumerator WatchCurrentStepCompletion(int watchedStepIndex)
    {
        while (activeGuidanceSteps != null
            && activeGuidanceStepIndex == watchedStepIndex
            && !isAdvancingGuidance)
        {
            if (IsCurrentStepComplete())
            {
                // The handle is cleared before advancing because BeginAdvanceToStep calls
                // StopCompletionWatch, which would otherwise stop this very coroutine.
                completionWatchCoroutine = null;
                BeginAdvanceToStep(watchedStepIndex + 1);
                yield break;
            }

            yield return null;
        }

        completionWatchCoroutine = null;
    }

    private void StopCompletionWatch()
    {
        if (completionWatchCoroutine != null)
        {
            StopCoroutine(completionWatchCoroutine);
            completionWatchCoroutine = null;
        }
    }

    /// <summary>
    /// Runs as a listener on the focused button; on the last step the requested index equals the
    /// chain length, so BeginAdvanceToStep ends guidance.
    /// </summary>
    private void HandleTargetClicked()
    {
        if (activeGuidanceSteps == null)
        {
            StopGuidance();
            return;
        }

        BeginAdvanceToStep(activeGuidanceStepIndex + 1);
    }

    /// <summary>
    /// Ignored during an advance. Otherwise it tears down the current focus and starts polling for
    /// the next step. Because activeTarget is cleared but the overlay is not hidden, the blockers
    /// keep their last layout until the next focus or StopGuidance.
    /// </summary>
    private void BeginAdvanceToStep(int nextStepIndex)
    {
        if (isAdvancingGuidance)
        {
            return;
        }

        if (activeGuidanceSteps == null)
        {
            StopGuidance();
            return;
        }

        // For a three-step chain, clicking step index 2 asks for index 3, which equals the length,
        // so guidance ends.
        if (nextStepIndex >= activeGuidanceSteps.Length)
        {
            StopGuidance();
            return;
        }

        ClearTargetClickAdvance();
        StopCompletionWatch();
        activeTarget = null;
        StopDeferredRefresh();
        StopAdvance();
        advanceCoroutine = StartCoroutine(AdvanceToStep(nextStepIndex));
    }

    /// <summary>
    /// Sets the advancing flag and the new index at once, waits StepResolveInitialFrameDelay
    /// frames, then polls every frame. It accumulates unscaled time, so the timeout still runs
    /// while Time.timeScale is zero. Polling continues until elapsed exceeds ten seconds, after
    /// which guidance stops.
    /// </summary>
    private IEnumerator AdvanceToStep(int nextStepIndex)
    {
        isAdvancingGuidance = true;
        activeGuidanceStepIndex = nextStepIndex;

        for (int i = 0; i < StepResolveInitialFrameDelay; i++)
        {
            yield return null;
        }

        float elapsed = 0f;
        while (elapsed <= StepResolveTimeout)
        {
            // Run on every poll, so a predicate that turns true while waiting pushes the index
            // further; a false return means guidance is already stopped.
            if (!SkipCompletedSteps())
            {
                yield break;
            }

            // Forces layout before checking, so a target activated this frame reports its real
            // rect and hierarchy state.
            Canvas.ForceUpdateCanvases();
            RectTransform target = ResolveCurrentStepTarget();
            if (IsFocusableTarget(target))
            {
                // The flag and handle are cleared before focusing, so FocusCurrentStep's own
                // teardown and the next LateUpdate treat this advance as finished.
                isAdvancingGuidance = false;
                advanceCoroutine = null;
                FocusCurrentStep();
                yield break;
            }

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // The handle is cleared first so StopGuidance's StopAdvance does not try to stop the
        // coroutine that is calling it.
        advanceCoroutine = null;
        StopGuidance();
    }

    private void StopAdvance()
    {
        if (advanceCoroutine != null)
        {
            StopCoroutine(advanceCoroutine);
            advanceCoroutine = null;
        }
    }

    /// <summary>
    /// Builds a default overlay only when none is assigned: a full-stretch root under
    /// ResolveOverlayParent, four dark click-blocking images, four gold strips that let clicks
    /// through, and a close button, all starting hidden. Both paths end in
    /// ConfigureExistingOverlay, whose reparenting then has nothing to move for the freshly built
    /// overlay.
    /// </summary>
    private void EnsureOverlay()
    {
        if (overlayRoot != null)
        {
            ConfigureExistingOverlay();
            return;
        }

        RectTransform parent = ResolveOverlayParent();
        GameObject overlayObject = new GameObject("QuestGuidanceOverlay", typeof(RectTransform));
        overlayObject.transform.SetParent(parent, false);
        overlayRoot = overlayObject.GetComponent<RectTransform>();
        overlayRoot.anchorMin = Vector2.zero;
        overlayRoot.anchorMax = Vector2.one;
        overlayRoot.offsetMin = Vector2.zero;
        overlayRoot.offsetMax = Vector2.zero;
        overlayRoot.SetAsLastSibling();

        // Blockers catch raycasts so clicks outside the hole cannot reach the UI underneath.
        topBlocker = CreateImageRect("TopBlocker", overlayRoot, new Color(0f, 0f, 0f, 0.72f), true);
        bottomBlocker = CreateImageRect("BottomBlocker", overlayRoot, new Color(0f, 0f, 0f, 0.72f), true);
        leftBlocker = CreateImageRect("LeftBlocker", overlayRoot, new Color(0f, 0f, 0f, 0.72f), true);
        rightBlocker = CreateImageRect("RightBlocker", overlayRoot, new Color(0f, 0f, 0f, 0.72f), true);
        // Frames sit inside the hole over the target's padded area, so they must not catch
        // raycasts or they would swallow clicks on the target's edge.
        topFrame = CreateImageRect("TopFrame", overlayRoot, new Color(1f, 0.82f, 0.25f, 1f), false);
        bottomFrame = CreateImageRect("BottomFrame", overlayRoot, new Color(1f, 0.82f, 0.25f, 1f), false);
        leftFrame = CreateImageRect("LeftFrame", overlayRoot, new Color(1f, 0.82f, 0.25f, 1f), false);
        rightFrame = CreateImageRect("RightFrame", overlayRoot, new Color(1f, 0.82f, 0.25f, 1f), false);
        closeButton = CreateCloseButton(overlayRoot);
        overlayRoot.gameObject.SetActive(false);
        ConfigureExistingOverlay();
    }

    /// <summary>
    /// Runs on every Awake and StartGuidance. It reparents the overlay to full screen, fills
    /// missing references by name, stretches the root, forces the raycast flags (blockers on,
    /// frames off) whatever the prefab set, and wires the close button.
    /// </summary>
    private void ConfigureExistingOverlay()
    {
        AttachOverlayToFullscreenParent();
        CacheOverlayRefs();
        StretchToParent(overlayRoot);
        ConfigureImageRaycast(topBlocker, true);
        ConfigureImageRaycast(bottomBlocker, true);
        ConfigureImageRaycast(leftBlocker, true);
        ConfigureImageRaycast(rightBlocker, true);
        ConfigureImageRaycast(topFrame, false);
        ConfigureImageRaycast(bottomFrame, false);
        ConfigureImageRaycast(leftFrame, false);
        ConfigureImageRaycast(rightFrame, false);
        WireCloseButton();
    }

    /// <summary>
    /// Moves the overlay only when it is not already under the resolved parent, and guards against
    /// parenting it to itself.
    /// </summary>
    private void AttachOverlayToFullscreenParent()
    {
        if (overlayRoot == null)
        {
            return;
        }

        RectTransform parent = ResolveOverlayParent();
        if (parent == null || parent == overlayRoot || overlayRoot.parent == parent)
        {
            return;
        }

        overlayRoot.SetParent(parent, false);
        overlayRoot.SetAsLastSibling();
    }

    /// <summary>
    /// Prefers the safe area's parent so the dimming also covers the screen outside the safe-area
    /// insets. It falls back to the safe area, then to the nearest Canvas above the overlay or this
    /// object (inactive ones included), then to this object's own transform.
    /// </summary>
    private RectTransform ResolveOverlayParent()
    {
        if (lobbyController != null && lobbyController.safeArea != null)
        {
            RectTransform parent = lobbyController.safeArea.parent as RectTransform;
            if (parent != null)
            {
                return parent;
            }

            return lobbyController.safeArea;
        }

        Canvas canvas = overlayRoot != null ? overlayRoot.GetComponentInParent<Canvas>(true) : GetComponentInParent<Canvas>(true);
        RectTransform canvasRect = canvas != null ? canvas.GetComponent<RectTransform>() : null;
        if (canvasRect != null)
        {
            return canvasRect;
        }

        return transform as RectTransform;
    }

    /// <summary>
    /// Keeps assigned references and looks up only the missing ones, using the same names the
    /// builder creates, so a prefab that uses those names needs no wiring. The close button is
    /// taken from "Button_CloseGuidance" or "Button_Close", on that rect or on any child.
    /// </summary>
    private void CacheOverlayRefs()
    {
        if (overlayRoot == null)
        {
            return;
        }

        topBlocker = topBlocker != null ? topBlocker : FindOverlayRect("TopBlocker");
        bottomBlocker = bottomBlocker != null ? bottomBlocker : FindOverlayRect("BottomBlocker");
        leftBlocker = leftBlocker != null ? leftBlocker : FindOverlayRect("LeftBlocker");
        rightBlocker = rightBlocker != null ? rightBlocker : FindOverlayRect("RightBlocker");
        topFrame = topFrame != null ? topFrame : FindOverlayRect("TopFrame");
        bottomFrame = bottomFrame != null ? bottomFrame : FindOverlayRect("BottomFrame");
        leftFrame = leftFrame != null ? leftFrame : FindOverlayRect("LeftFrame");
        rightFrame = rightFrame != null ? rightFrame : FindOverlayRect("RightFrame");

        if (closeButton == null)
        {
            RectTransform closeRect = FindOverlayRect("Button_CloseGuidance");
            closeRect = closeRect != null ? closeRect : FindOverlayRect("Button_Close");
            if (closeRect != null)
            {
                closeButton = closeRect.GetComponent<Button>();
                if (closeButton == null)
                {
                    closeButton = closeRect.GetComponentInChildren<Button>(true);
                }
            }
        }
    }

    /// <summary>
    /// Includes inactive descendants, since overlay parts are usually hidden when this runs.
    /// </summary>
    private RectTransform FindOverlayRect(string childName)
    {
        return FindDeepChild(overlayRoot, childName) as RectTransform;
    }

    private Transform FindDeepChild(Transform parent, string childName)
    {
        return FindDeepChild(parent, childName, false);
    }

    /// <summary>
    /// Depth-first pre-order: each child is tested before its own subtree, so a shallower match
    /// that comes earlier in child order wins. A rejected inactive match still has its subtree
    /// searched.
    /// </summary>
    private Transform FindDeepChild(Transform parent, string childName, bool requireActiveInHierarchy)
    {
        if (parent == null)
        {
            return null;
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == childName)
            {
                if (!requireActiveInHierarchy || child.gameObject.activeInHierarchy)
                {
                    return child;
                }
            }

            Transform found = FindDeepChild(child, childName, requireActiveInHierarchy);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Also centers the pivot, which SetRect relies on so that overlayRoot's local coordinates
    /// measure from the middle of its rect.
    /// </summary>
    private void StretchToParent(RectTransform rect)
    {
        if (rect == null)
        {
            return;
        }

        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0.5f);
    }

    /// <summary>
    /// Rects without an Image are left untouched.
    /// </summary>
    private void ConfigureImageRaycast(RectTransform rect, bool raycastTarget)
    {
        if (rect == null)
        {
            return;
        }

        Image image = rect.GetComponent<Image>();
        if (image != null)
        {
            image.raycastTarget = raycastTarget;
        }
    }

    /// <summary>
    /// Remove-then-add keeps exactly one StopGuidance listener no matter how often configuration
    /// runs, including the one CreateCloseButton already added.
    /// </summary>
    private void WireCloseButton()
    {
        if (closeButton == null)
        {
            return;
        }

        closeButton.onClick.RemoveListener(StopGuidance);
        closeButton.onClick.AddListener(StopGuidance);
    }

    private RectTransform CreateImageRect(string name, RectTransform parent, Color color, bool raycastTarget)
    {
        GameObject imageObject = new GameObject(name, typeof(RectTransform), typeof(Image));
        imageObject.transform.SetParent(parent, false);
        Image image = imageObject.GetComponent<Image>();
        image.color = color;
        image.raycastTarget = raycastTarget;
        return imageObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// An 86-unit square pinned to the top-right corner, inset 26 units, with a centered "X" label
    /// stretched over it.
    /// </summary>
    private Button CreateCloseButton(RectTransform parent)
    {
        GameObject buttonObject = new GameObject("Button_CloseGuidance", typeof(RectTransform), typeof(Image), typeof(Button));
        buttonObject.transform.SetParent(parent, false);
        RectTransform rect = buttonObject.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(1f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(1f, 1f);
        rect.anchoredPosition = new Vector2(-26f, -26f);
        rect.sizeDelta = new Vector2(86f, 86f);

        Image background = buttonObject.GetComponent<Image>();
        background.color = new Color(0.06f, 0.08f, 0.12f, 0.92f);
        Button button = buttonObject.GetComponent<Button>();
        button.onClick.AddListener(StopGuidance);

        GameObject textObject = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
        textObject.transform.SetParent(buttonObject.transform, false);
        RectTransform textRect = textObject.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        TextMeshProUGUI label = textObject.GetComponent<TextMeshProUGUI>();
        label.text = "X";
        label.fontSize = 48f;
        label.alignment = TextAlignmentOptions.Center;
        label.color = Color.white;
        return button;
    }

    /// <summary>
    /// Converts the target's world corners into overlayRoot space and takes their bounding box,
    /// which also covers rotated or scaled targets. It then pads the box and clamps it to the
    /// overlay. Example: a box with x from 100 to 300 and y from -50 to 50, with padding 18, gives
    /// a hole from 82 to 318 and from -68 to 68; with thickness 7, the top strip spans y 61 to 68.
    /// </summary>
    private void RefreshFocusLayout()
    {
        if (activeTarget == null || overlayRoot == null)
        {
            return;
        }

        activeTarget.GetWorldCorners(targetCorners);
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;

        for (int i = 0; i < targetCorners.Length; i++)
        {
            Vector3 overlayPoint = overlayRoot.InverseTransformPoint(targetCorners[i]);
            minX = Mathf.Min(minX, overlayPoint.x);
            maxX = Mathf.Max(maxX, overlayPoint.x);
            minY = Mathf.Min(minY, overlayPoint.y);
            maxY = Mathf.Max(maxY, overlayPoint.y);
        }

        Rect overlayRect = overlayRoot.rect;
        float padding = Mathf.Max(0f, focusPadding);
        float thickness = Mathf.Max(0f, frameThickness);
        // Clamping means a target partly off-screen gets a hole cut at the overlay edge, and one
        // fully off-screen gets a zero-width hole.
        float left = Mathf.Clamp(minX - padding, overlayRect.xMin, overlayRect.xMax);
        float right = Mathf.Clamp(maxX + padding, overlayRect.xMin, overlayRect.xMax);
        float bottom = Mathf.Clamp(minY - padding, overlayRect.yMin, overlayRect.yMax);
        float top = Mathf.Clamp(maxY + padding, overlayRect.yMin, overlayRect.yMax);

        // Left and right blockers cover only the hole's vertical band while top and bottom span
        // the full width, so the four tile the overlay without overlapping.
        SetRect(leftBlocker, overlayRect.xMin, bottom, left, top);
        SetRect(rightBlocker, right, bottom, overlayRect.xMax, top);
        SetRect(topBlocker, overlayRect.xMin, top, overlayRect.xMax, overlayRect.yMax);
        SetRect(bottomBlocker, overlayRect.xMin, overlayRect.yMin, overlayRect.xMax, bottom);

        SetRect(topFrame, left, top - thickness, right, top);
        SetRect(bottomFrame, left, bottom, right, bottom + thickness);
        SetRect(leftFrame, left, bottom, left + thickness, top);
        SetRect(rightFrame, right - thickness, bottom, right, top);
    }

    /// <summary>
    /// Skipped while the component is inactive or disabled, since Unity cannot start a coroutine
    /// there; OnEnable queues it again later.
    /// </summary>
    private void QueueDeferredRefresh()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        StopDeferredRefresh();
        deferredRefreshCoroutine = StartCoroutine(DeferredRefresh());
    }

    private void StopDeferredRefresh()
    {
        if (deferredRefreshCoroutine != null)
        {
            StopCoroutine(deferredRefreshCoroutine);
            deferredRefreshCoroutine = null;
        }
    }

    /// <summary>
    /// Re-runs the forced layout and the hole placement one frame and two frames later, so targets
    /// whose layout settles after activation are framed correctly.
    /// </summary>
    private IEnumerator DeferredRefresh()
    {
        yield return null;
        Canvas.ForceUpdateCanvases();
        RefreshFocusLayout();
        yield return null;
        Canvas.ForceUpdateCanvases();
        RefreshFocusLayout();
        deferredRefreshCoroutine = null;
    }

    /// <summary>
    /// Converts edge coordinates in overlayRoot space into a center-anchored position and size.
    /// This works because StretchToParent sets overlayRoot's pivot to the center. Inverted edges,
    /// such as a strip thicker than the hole, are clamped to zero size.
    /// </summary>
    private void SetRect(RectTransform rect, float left, float bottom, float right, float top)
    {
        if (rect == null)
        {
            return;
        }

        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = new Vector2((left + right) * 0.5f, (bottom + top) * 0.5f);
        rect.sizeDelta = new Vector2(Mathf.Max(0f, right - left), Mathf.Max(0f, top - bottom));
    }
}
