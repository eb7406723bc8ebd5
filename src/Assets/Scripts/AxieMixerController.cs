/*
 * Builds a Spine SkeletonGraphic under a UI root, either from Axie genes through the mixer's
 * builder or from a prepared chimera asset, then drives its animations and accessory attachments.
 * InitiateMix destroys any previous graphic, spawns a new one and arms the random-animation
 * countdown that Update consumes. Each one-shot plays on track 1 and subscribes SpineEndHandler,
 * which restores the looping default on track 0 and rearms the countdown. Accessories are equipped
 * by alias only after the slot, bone and Resources assets check out, and their graphics are moved
 * to the root's layer and switched to a cached UI-shader material copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;
using SkyMavis.AxieMixer.Unity;

public class AxieMixerController : MonoBehaviour
{
    private const string AccessoryUiShaderName = "Spine/SkeletonGraphic";
    /// <summary>
    /// Static, so all controllers share it: maps each source accessory material to one runtime copy
    /// using the UI shader, so repeated equips reuse that copy instead of creating a new material
    /// each time.
    /// </summary>
    private static readonly Dictionary<Material, Material> AccessoryUiMaterialCache = new Dictionary<Material, Material>();
    /// <summary>
    /// InitiateMix calls Mixer.Init before this builder is used.
    /// </summary>
    private Axie2dBuilder builder => Mixer.Builder;

    public RectTransform axieRoot;

    public Axie axie;
    public ChimeraMap chimera;
    public SkeletonGraphic skeletonGraphic;
    public string defaultAnimation;
    public MixerType mixerType;
    
    public bool shouldAnimate;
    public bool disableMysticSuit = false;
    public bool randomizeAnimation;
    public bool shouldAnimateRandomly;
    public List<string> randomAnimationList;
    /// <summary>
    /// scale goes to the gene builder and to accessory Init; on the chimera path it is multiplied
    /// by the chimera's own scale.
    /// </summary>
    [Space(20)]

    public float scale = 0.0035f;
    /// <summary>
    /// Vertical anchored position, in UI units, given to every spawned graphic.
    /// </summary>
    public float yOffset = -90f;

    [Space(20)]

    public Dictionary<string, string> meta = new Dictionary<string, string>();

    public AccessoryGraphicController accessory;
    /// <summary>
    /// Bounds in seconds for the delay before a random one-shot, drawn by the float overload of
    /// Random.Range, so for 1 and 5 any value from 1 to 5 is possible.
    /// </summary>
    public float minRandomDuration = 1f, maxRandomDuration = 5f;
    public float randomTimer;

    /// <summary>
    /// Holds the name of the most recent one-shot sent to track 1.
    /// </summary>
    public string lastPlayedAnimation;
    
    [Space(20)]
    public string gainAnimation="battle/get-buff";
    public string evadeAnimation="defense/evade";
    public string receiveDamageAnimation="defense/hit-with-shield";
    public string victoryAnimation="activity/victory-pose-back-flip";
    
    public string attackAnimation="attack/ranged/cast-low";
    public string skillAnimation="attack/ranged/cast-fly";

    /// <summary>
    /// Fires at most one random animation per arming: the flag is cleared once the timer runs out,
    /// and SpineEndHandler rearms it after that one-shot completes.
    /// </summary>
    void Update()
    {
        if (shouldAnimateRandomly)
        {
            randomTimer -= Time.deltaTime;
            if (randomTimer <= 0)
            {
                // The int overload excludes the maximum, so the index runs from 0 to Count - 1.
                var randomIndex = UnityEngine.Random.Range(0, randomAnimationList.Count);
                var animationString = randomAnimationList[randomIndex];
            
                if (skeletonGraphic != null) {
                    // Track 1 plays over the looping default on track 0 without replacing it.
                    skeletonGraphic.AnimationState.SetAnimation(1, animationString, false);
                    lastPlayedAnimation = animationString;
            
                    skeletonGraphic.AnimationState.Complete += SpineEndHandler;
                }

                shouldAnimateRandomly = false;
            }
        }
    }

    /// <summary>
    /// Arms the countdown only when both shouldAnimate and randomizeAnimation are set; otherwise
    /// the flag and timer keep their current values.
    /// </summary>
    public void InitiateRandomAnimation()
    {
        if (shouldAnimate && randomizeAnimation)
        {
            var timer = UnityEngine.Random.Range(minRandomDuration, maxRandomDuration);
            shouldAnimateRandomly = true;
            randomTimer = timer;
        }
    }

    public void InitiateMix()
    {
        Mixer.Init();
        // DestroyImmediate removes the old graphic and its accessory child at once, before the new
        // "Spine" object is created under the same root.
        if (skeletonGraphic != null) {
            DestroyImmediate(skeletonGraphic.gameObject);
        }

        if (mixerType.Equals(MixerType.Axie))
        {
            // Without genes it logs and returns before meta is rebuilt or any graphic is spawned,
            // so the random countdown is not armed either.
            if (string.IsNullOrEmpty(axie.newGenes))
            {
                Debug.LogError($"[{axie.id}] genes not found!!!");
                return;
            }
        
            // Rebuilt on each mix: one optional suit flag plus one entry per equipment alias with
            // the value "accessory"; Dictionary.Add throws if two equipment entries share an
            // alias.
            meta = new Dictionary<string, string>();

            if (disableMysticSuit)
            {
                meta.Add("accessory-suit-off", "1");
            }

            foreach (var eq in axie.equipmentInstances)
            {
                meta.Add(eq.alias, "accessory");
            }

            var builderResult = builder.BuildSpineFromGene(axie.id, axie.newGenes, meta, scale, true);
            SpawnSkeletonGraphic(builderResult);
        }
        else if (mixerType.Equals(MixerType.Chimera))
        {
            SpawnChimera();
        }
        
        // Runs after both spawn paths, so the countdown starts only once a graphic exists.
        InitiateRandomAnimation();
    }

    public void PlayEvade()
    {
        PlayAnimation(evadeAnimation);
    }
    
    public void PlayReceiveDamage()
    {
        PlayAnimation(receiveDamageAnimation);
    }
    
    public void PlayAttack()
    {
        PlayAnimation(attackAnimation);
    }
    
    public void PlaySkill()
    {
        PlayAnimation(skillAnimation);
    }
    
    public void PlayVictory()
    {
        PlayAnimation(victoryAnimation);
    }
    
    public void PlayGain()
    {
        PlayAnimation(gainAnimation);
    }

    public void PlayDefaultAnimation()
    {
        skeletonGraphic.AnimationState.SetAnimation(0, defaultAnimation, true);
    }

    public void PlayAnimation(string animationName)
    {
        if (skeletonGraphic != null) {
            skeletonGraphic.AnimationState.SetAnimation(1, animationName, false);
            lastPlayedAnimation = animationName;
            
            skeletonGraphic.AnimationState.Complete += SpineEndHandler;
        }
    }
    
    /// <summary>
    /// Unlike the Axie path, which hands scale to the builder and keeps a unit local scale, this
    /// one scales the transform itself: chimera.scale 100 with scale 0.0035 gives 0.35.
    /// </summary>
    private void SpawnChimera()
    {
        skeletonGraphic = SkeletonGraphic.NewSkeletonGraphicGameObject(chimera.skeletonDataAsset, axieRoot, chimera.material);
        skeletonGraphic.gameObject.name = "Spine";
        skeletonGraphic.gameObject.layer = axieRoot.gameObject.layer;
        skeletonGraphic.rectTransform.sizeDelta = new Vector2(1, 1);
        skeletonGraphic.rectTransform.localScale = new Vector3(chimera.scale * scale, chimera.scale * scale, 1);
        skeletonGraphic.rectTransform.anchoredPosition = new Vector2(0, yOffset);
        
        // The skin and setup pose are applied after Initialize so slots show the default skin
        // before any animation runs.
        skeletonGraphic.Initialize(true);
        skeletonGraphic.Skeleton.SetSkin("default");
        skeletonGraphic.Skeleton.SetSlotsToSetupPose();

        // The names are copied before PlayDefaultAnimation below, so the idle, the Play methods
        // and SpineEndHandler all use the chimera's clips.
        defaultAnimation = chimera.defaultAnimation;
        gainAnimation = chimera.gainAnimation;
        evadeAnimation = chimera.evadeAnimation;
        receiveDamageAnimation = chimera.receiveDamageAnimation;
        victoryAnimation = chimera.victoryAnimation;
        attackAnimation = chimera.attackAnimation;
        skillAnimation = chimera.skillAnimation;
        
        skeletonGraphic.gameObject.AddComponent<AutoBlendAnimGraphicController>();

        if (shouldAnimate) {
            PlayDefaultAnimation();
        }
    }

    /// <summary>
    /// Reparents an existing accessory controller under the current skeleton and re-equips every
    /// meta alias marked "accessory"; it needs skeletonGraphic to exist.
    /// </summary>
    public void InitAccessory()
    {
        if (accessory != null)
        {
            accessory.transform.SetParent(skeletonGraphic.transform, false);
            accessory.Init(scale);
            NormalizeAccessoryRendering();

            foreach (var kvp in meta)
            {
                if (kvp.Value == "accessory")
                {
                    TryEquipAccessory(kvp.Key);
                }
            }
        }
    }

    void SpawnSkeletonGraphic(Axie2dBuilderResult builderResult)
    {
        skeletonGraphic = SkeletonGraphic.NewSkeletonGraphicGameObject(builderResult.skeletonDataAsset, axieRoot, builderResult.sharedGraphicMaterial);
        skeletonGraphic.gameObject.name = "Spine";
        skeletonGraphic.gameObject.layer = axieRoot.gameObject.layer;
        skeletonGraphic.rectTransform.sizeDelta = new Vector2(1, 1);
        skeletonGraphic.rectTransform.localScale = Vector3.one;
        skeletonGraphic.rectTransform.anchoredPosition = new Vector2(0, yOffset);
        
        skeletonGraphic.Initialize(true);
        skeletonGraphic.Skeleton.SetSkin("default");
        skeletonGraphic.Skeleton.SetSlotsToSetupPose();
        
        skeletonGraphic.gameObject.AddComponent<AutoBlendAnimGraphicController>();

        if (shouldAnimate) {
            PlayDefaultAnimation();
        }

        // A mystic controller is added only when the body entry contains "mystic" and both
        // body-class and body-id are present.
        if (builderResult.adultCombo.ContainsKey("body") && builderResult.adultCombo["body"].Contains("mystic"))
        {
            if (builderResult.adultCombo.TryGetValue("body-class", out var cls) && builderResult.adultCombo.TryGetValue("body-id", out var id))
            {
                var mysticController = skeletonGraphic.gameObject.AddComponent<MysticIdGraphicController>();
                mysticController.Init(cls, id);
            }
        }

        // A fresh accessory object is created on each spawn as a child of the skeleton, so it is
        // destroyed with the skeleton on the next mix.
        accessory = new GameObject("accessory", typeof(AccessoryGraphicController)).GetComponent<AccessoryGraphicController>();
        accessory.transform.SetParent(skeletonGraphic.transform, false);
        accessory.Init(scale);
        NormalizeAccessoryRendering();

        // Equips from the builder's adultCombo rather than from meta.
        foreach (var kvp in builderResult.adultCombo)
        {
            if (kvp.Value == "accessory")
            {
                TryEquipAccessory(kvp.Key);
            }
        }
    }

    /// <summary>
    /// Runs its checks in order, and each failure logs with the mixer label and returns false
    /// without equipping.
    /// </summary>
    private bool TryEquipAccessory(string accessoryAlias)
    {
        if (accessory == null)
        {
            Debug.LogError($"[{GetType().Name}] Missing accessory controller while equipping '{accessoryAlias}' for '{GetMixerTargetLabel()}'.");
            return false;
        }

        if (skeletonGraphic == null || skeletonGraphic.Skeleton == null)
        {
            Debug.LogError($"[{GetType().Name}] Missing initialized skeleton while equipping '{accessoryAlias}' for '{GetMixerTargetLabel()}'.");
            return false;
        }

        if (!TryInferAccessorySlot(accessoryAlias, out var slotName))
        {
            Debug.LogError($"[{GetType().Name}] Unable to infer accessory slot from alias '{accessoryAlias}'.");
            return false;
        }

        // For an alias such as "abc01" with slot "abc", the bone is "@body-abc" and the folder is
        // "accessory/abc/abc01/abc01".
        var boneName = $"@body-{slotName}";
        if (skeletonGraphic.Skeleton.FindBone(boneName) == null)
        {
            Debug.LogError($"[{GetType().Name}] Missing accessory bone '{boneName}' for alias '{accessoryAlias}' on '{GetMixerTargetLabel()}'.");
            return false;
        }

        var assetFolder = $"accessory/{slotName}/{accessoryAlias}/{accessoryAlias}";
        var localSkeletonPath = $"{assetFolder}_SkeletonData";
        var localMaterialPath = $"{assetFolder}_Material";

        // These loads only confirm the assets exist; Equip receives just the alias.
        if (Resources.Load<SkeletonDataAsset>(localSkeletonPath) == null ||
            Resources.Load<Material>(localMaterialPath) == null)
        {
            Debug.LogError($"[{GetType().Name}] Missing local accessory assets for '{accessoryAlias}' (slot '{slotName}'). Expected Resources paths '{localSkeletonPath}' and '{localMaterialPath}'.");
            return false;
        }

        accessory.Equip(accessoryAlias);
        // Normalised again because Equip can add new child graphics that need the layer and
        // material settings.
        NormalizeAccessoryRendering();
        return true;
    }

    private void NormalizeAccessoryRendering()
    {
        if (accessory == null)
        {
            return;
        }

        // Falls back to this object's own layer when no root is assigned.
        var targetLayer = axieRoot != null ? axieRoot.gameObject.layer : gameObject.layer;
        SetLayerRecursively(accessory.transform, targetLayer);

        var accessoryGraphics = accessory.GetComponentsInChildren<SkeletonGraphic>(true);
        foreach (var accessoryGraphic in accessoryGraphics)
        {
            if (accessoryGraphic == null)
            {
                continue;
            }

            accessoryGraphic.gameObject.layer = targetLayer;
            // maskable lets parent UI masks clip the accessory, and raycastTarget false keeps it
            // from catching pointer events.
            accessoryGraphic.maskable = true;
            accessoryGraphic.raycastTarget = false;

            if (TryGetUiAccessoryMaterial(accessoryGraphic.material, out var uiMaterial))
            {
                accessoryGraphic.material = uiMaterial;
            }

            var canvasRenderer = accessoryGraphic.canvasRenderer;
            if (canvasRenderer != null)
            {
                canvasRenderer.cullTransparentMesh = true;
            }

            // Marking material and vertices dirty makes the UI rebuild with the new settings.
            accessoryGraphic.SetMaterialDirty();
            accessoryGraphic.SetVerticesDirty();
        }
    }

    /// <summary>
    /// Returns the source itself if it already uses the UI shader, otherwise a cached or newly
    /// created copy; it returns false only for a null source or a missing shader.
    /// </summary>
    private static bool TryGetUiAccessoryMaterial(Material sourceMaterial, out Material uiMaterial)
    {
        uiMaterial = null;
        if (sourceMaterial == null)
        {
            return false;
        }

        if (sourceMaterial.shader != null && sourceMaterial.shader.name == AccessoryUiShaderName)
        {
            uiMaterial = sourceMaterial;
            return true;
        }

        // The cached != null test skips copies that Unity has already destroyed, and a new one
        // replaces them.
        if (AccessoryUiMaterialCache.TryGetValue(sourceMaterial, out var cached) && cached != null)
        {
            uiMaterial = cached;
            return true;
        }

        // Shader.Find returns null when the shader is not included in the build.
        var uiShader = Shader.Find(AccessoryUiShaderName);
        if (uiShader == null)
        {
            Debug.LogWarning($"[{nameof(AxieMixerController)}] Unable to find UI shader '{AccessoryUiShaderName}' for accessory rendering.");
            return false;
        }

        var runtimeCopy = new Material(sourceMaterial)
        {
            name = sourceMaterial.name + " [UI]",
            shader = uiShader
        };

        AccessoryUiMaterialCache[sourceMaterial] = runtimeCopy;
        uiMaterial = runtimeCopy;
        return true;
    }

    /// <summary>
    /// Depth-first, covering the root and every descendant.
    /// </summary>
    private static void SetLayerRecursively(Transform root, int layer)
    {
        if (root == null)
        {
            return;
        }

        root.gameObject.layer = layer;
        for (var i = 0; i < root.childCount; i++)
        {
            SetLayerRecursively(root.GetChild(i), layer);
        }
    }

    /// <summary>
    /// Takes the letters before the first digit as the slot, for example "Mouth03" gives "mouth".
    /// It fails when the alias starts with a digit (prefix empty) or has no digit at all, and also
    /// when the prefix is not an AxieAccessoryType name (compared ignoring case) or is UNKNOWN.
    /// </summary>
    private static bool TryInferAccessorySlot(string accessoryAlias, out string slotName)
    {
        slotName = string.Empty;
        if (string.IsNullOrWhiteSpace(accessoryAlias))
        {
            return false;
        }

        var digitStartIndex = 0;
        while (digitStartIndex < accessoryAlias.Length && !char.IsDigit(accessoryAlias[digitStartIndex]))
        {
            digitStartIndex++;
        }

        if (digitStartIndex <= 0 || digitStartIndex >= accessoryAlias.Length)
        {
            return false;
        }

        slotName = accessoryAlias.Substring(0, digitStartIndex).ToLowerInvariant();
        return Enum.TryParse(slotName, true, out AxieAccessoryType accessoryType) && accessoryType != AxieAccessoryType.UNKNOWN;
    }

    /// <summary>
    /// Falls back to the GameObject name when the mode's data is null.
    /// </summary>
    private string GetMixerTargetLabel()
    {
        if (mixerType == MixerType.Axie && axie != null)
        {
            return $"Axie {axie.id}";
        }

        if (mixerType == MixerType.Chimera && chimera != null)
        {
            return !string.IsNullOrWhiteSpace(chimera.name) ? chimera.name : "Chimera";
        }

        return name;
    }

    /// <summary>
    /// The looping default also raises Complete on every loop, so those events are ignored. Only a
    /// finished one-shot unsubscribes the handler, clears both tracks, restores the idle on track 0
    /// and rearms the countdown.
    /// </summary>
    private void SpineEndHandler(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name != defaultAnimation)
        {
            if (skeletonGraphic != null) {
                skeletonGraphic.AnimationState.Complete -= SpineEndHandler;

                // Defensive reset so default idle always resumes after one-off actions.
                skeletonGraphic.AnimationState.ClearTracks();
                skeletonGraphic.AnimationState.SetAnimation(0, defaultAnimation, true);
            }
            InitiateRandomAnimation();
        }
    }
}
