/*
 * Loads UI sprites through one persistent ResourceHelper instance, using folder-prefixed keys such
 * as "Monsters/<name>". Most Load*Sprite methods build a key, call InitCache and go through
 * LoadSprite. LoadSprite reads a texture from a Unity Resources folder and returns it wrapped in a
 * Sprite. The two callback-based loaders instead pass the tail of the key to
 * APIHelper.DownloadImage and forward the resulting sprite to the caller's callback. The loaders
 * read the static instance, so a ResourceHelper must have run Awake before they are called, or
 * that dereference throws.
 */
using AxieMixer.Unity;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

public class ResourceHelper : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Later copies of the component destroy themselves, leaving this pointing at the
    /// first one.
    /// </summary>
    public static ResourceHelper instance;
    /// <summary>
    /// Keyed by the full folder-prefixed path, e.g. "Item/sword" for LoadItemSprite("sword").
    /// InitCache creates it on first use.
    /// </summary>
    public Dictionary<string, Sprite> spriteCache;
    
    /// <summary>
    /// Folder names that LoadSprite prefixes to each name to form the path inside a Resources
    /// folder.
    /// </summary>
    public static string MONSTER_ASSETS = "Monsters";
    public static string DOJO_ASSETS = "Dojo";
    public static string ITEM_ASSETS = "Item";
    public static string PRIMAL_ASSETS = "Primal";
    public static string MANA_ASSETS = "Mana";
    public static string META_ASSETS = "Meta";
    public static string STATS_ASSETS = "Stats";
    public static string EFFECT_ASSETS = "Effect";
    public static string QUESTS_ASSETS = "Quests";
    public static string PARTS_ASSETS = "Parts";
    public static string MODES_ASSETS = "Modes";
    public static string GEMS_ASSETS = "Gems";
    public static string LANDS_ASSETS = "Lands";
    public static string ENCHANT_ASSETS = "Enchant";
    public static string LANDICONS_ASSETS = "LandIcons";
    public static string ACCESSORY_ASSETS = "Accessory";

    /// <summary>
    /// RESOURCE_ASSETS and LANDICON_ASSETS only form cache keys and are stripped again before
    /// download. LANDICON_PATH is the lowercase folder placed in the download endpoint.
    /// LANDICON_ASSETS is distinct from LANDICONS_ASSETS, which names the local "LandIcons" folder.
    /// </summary>
    public static string RESOURCE_ASSETS = "Resources";
    public static string LANDICON_ASSETS = "Landicon";
    public static string LANDICON_PATH = "landicon";

    public static string LAND_ASSETS = "Land";
    public static string LAND_PATH = "land";

    public static string PROFILE_ICON_ASSETS = "ProfileIcon";


    public UnityAction<Sprite> callbackAction;

    /// <summary>
    /// The loaders call this before any lookup, because LoadSprite and the remote loaders index
    /// spriteCache directly.
    /// </summary>
    private static void InitCache()
    {
        if (instance.spriteCache == null)
        {
            instance.spriteCache = new Dictionary<string, Sprite>();
        }
    }

    /// <summary>
    /// The cache key is "Resources/&lt;name&gt;". LoadRemoteSprite strips that prefix again to form
    /// the download path.
    /// </summary>
    public static void LoadResourceSprite(string resourceName, UnityAction<Sprite> callbackAction)
    {
        InitCache();
        LoadRemoteSprite(RESOURCE_ASSETS + "/" + resourceName, callbackAction);
    }

    /// <summary>
    /// For example, iconUrl "forest" gives the key "Landicon/forest" and the endpoint
    /// "landicon/forest.png".
    /// </summary>
    public static void LoadResourceLandIconSprite(string iconUrl, UnityAction<Sprite> callbackAction)
    {
        InitCache();
        LoadRemoteSubPathSprite(LANDICON_ASSETS + "/" + iconUrl, LANDICON_ASSETS + "/", LANDICON_PATH, callbackAction);
    }

    public static Sprite LoadProfileIconSprite(string profileIconId)
    {
        InitCache();
        return LoadSprite(PROFILE_ICON_ASSETS + "/" + profileIconId);
    }

    public static Sprite LoadMonsterSprite(string monsterName)
    {
        InitCache();
        return LoadSprite(MONSTER_ASSETS + "/" + monsterName);
    }

    public static Sprite LoadPartSprite(string partName)
    {
        InitCache();
        return LoadSprite(PARTS_ASSETS + "/" + partName);
    }

    public static Sprite LoadItemSprite(string itemName)
    {
        InitCache();
        return LoadSprite(ITEM_ASSETS + "/" + itemName);
    }

    public static Sprite LoadItemSprite(ItemBaseObj itemBase)
    {
        if(itemBase == null)
        {
            return null;
        }

        // ManaCore items are looked up by item name in the Mana folder, and every other type by
        // imageUrl in the Item folder. The type check compares against the enum member's name as
        // an exact, case-sensitive string.
        if (itemBase.type == ItemBaseType.ManaCore.ToString())
        {
            return LoadManaSprite(itemBase.name);
        }
        else
        {
            // An item without an imageUrl returns null without the error log that LoadSprite
            // writes for a missing texture.
            if (string.IsNullOrEmpty(itemBase.imageUrl))
            {
                return null;
            }
            else
            {
                return LoadItemSprite(itemBase.imageUrl);
            }
        }


    }

    public static Sprite LoadManaSprite(string manaName)
    {
        if(string.IsNullOrEmpty(manaName))
        {
            return null;
        }
        InitCache();
        // Drops one trailing space plus Roman-numeral suffix, so "Storm II" and "Storm IV" both
        // load "Mana/Storm". Only uppercase numerals at the very end match, so "Storm ii" and "II
        // Storm" stay unchanged.
        string removedName = Regex.Replace(manaName, " [IVXLCDM]+$", "");
        return LoadSprite(MANA_ASSETS + "/" + removedName);
    }

    public static Sprite LoadModeSprite(string modeName)
    {
        InitCache();
        return LoadSprite(MODES_ASSETS + "/" + modeName);
    }

    public static Sprite LoadStatSprite(string statName)
    {
        InitCache();
        return LoadSprite(STATS_ASSETS + "/" + statName);
    }

    public static Sprite LoadLandSprite(string landKey)
    {
        InitCache();
        return LoadSprite(LANDS_ASSETS + "/" + landKey);
    }

    public static Sprite LoadLandIconsSprite(string landIconKey)
    {
        InitCache();
        return LoadSprite(LANDICONS_ASSETS + "/" + landIconKey);
    }

    private static string TrimPrimal(string input)
    {
        // Keeps everything up to and including the first "Core" that ends a word and drops the
        // rest, so "Fire Core Lv2" becomes "Fire Core". "Cores" does not match because no word
        // boundary follows "Core", and the match is case-sensitive.
        return Regex.Replace(input, @"(Core)\b.*", "$1");
    }

    public static Sprite LoadPrimalSprite(string primalName)
    {
        InitCache();
        return LoadSprite(PRIMAL_ASSETS + "/" + TrimPrimal(primalName));
    }

    public static Sprite LoadGemSprite(string gemName)
    {
        InitCache();
        return LoadSprite(GEMS_ASSETS + "/" + gemName);
    }

    public static Sprite LoadMetaSprite(string metaName)
    {
        InitCache();
        return LoadSprite(META_ASSETS + "/" + metaName);
    }

    public static Sprite LoadAccessorySprite(string accessoryKey)
    {
        InitCache();
        return LoadSprite(ACCESSORY_ASSETS + "/" + accessoryKey);
    }

    public static Sprite LoadEffectSprite(string effectName)
    {
        InitCache();
        return LoadSprite(EFFECT_ASSETS + "/" + effectName);
    }

    public static Sprite LoadDojoSprite(string dojoName)
    {
        InitCache();
        return LoadSprite(DOJO_ASSETS + "/" + dojoName);
    }


    public static Sprite LoadQuestsSprite(string questName)
    {
        InitCache();
        return LoadSprite(QUESTS_ASSETS + "/" + questName);
    }

    public static Sprite LoadEnchantSprite(string enchantTypeName)
    {
        InitCache();
        return LoadSprite(ENCHANT_ASSETS + "/" + enchantTypeName);
    }

    private static Sprite LoadSprite(string resourcePath)
    {
        // A cache hit skips the Resources load entirely. Keys are compared exactly, so
        // "Item/Sword" and "Item/sword" are different entries.
        if (instance.spriteCache.ContainsKey(resourcePath))
        {
            return instance.spriteCache[resourcePath];
        }

        // The path is relative to a Resources folder and carries no file extension. A missing
        // asset comes back as null and is handled below.
        Texture2D tex = (Texture2D)Resources.Load(resourcePath);

        if (tex == null)
        {
            Debug.LogError(resourcePath + " is not found!");
            return null;
        }

        // Uses the whole texture with a centred pivot at 100 pixels per unit, so a 256×128 texture
        // becomes a 2.56×1.28-unit sprite. Extrude 1 and the FullRect mesh type give a plain quad.
        var rect = new Rect(0, 0, tex.width, tex.height);
        var spriteCenter = new Vector2(0.5f, 0.5f);
        return Sprite.Create(tex, rect, spriteCenter, 100f, 1, SpriteMeshType.FullRect);
    }

    private static void LoadRemoteSubPathSprite(string resourcePath, string toRemove, string subPath, UnityAction<Sprite> callbackAction)
    {
        if (instance.spriteCache.ContainsKey(resourcePath))
        {
            callbackAction.Invoke(instance.spriteCache[resourcePath]);
            return;
        }

        // Replace removes every occurrence of toRemove, not only the leading one, before ".png" is
        // appended.
        var landIconName = resourcePath.Replace(toRemove, "");
        var endpoint = subPath + "/" + landIconName + ".png";

        // The download callback's name argument is dropped. Only the sprite is forwarded, and only
        // when a callback was given.
        APIHelper.DownloadImage(endpoint, (name, sprite) => { if (callbackAction != null) callbackAction.Invoke(sprite); });
    }


    private static void LoadRemoteSprite(string resourcePath, UnityAction<Sprite> callbackAction)
    {
        if (instance.spriteCache.ContainsKey(resourcePath))
        {
            callbackAction.Invoke(instance.spriteCache[resourcePath]);
            return;
        }

        var resourceAssets = RESOURCE_ASSETS + "/";
        // The endpoint is the caller's resourceName as given, with no ".png" appended, unlike the
        // land-icon path.
        var toLoadTargetPath = resourcePath.Replace(resourceAssets, "");
        APIHelper.DownloadImage(toLoadTargetPath, (name, sprite) => { if (callbackAction != null) callbackAction.Invoke(sprite); });
    }

    /// <summary>
    /// Keeps the first instance across scene loads and destroys the whole GameObject of any later
    /// duplicate, so other components on that object are destroyed with it.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
