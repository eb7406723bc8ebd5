/*
 * Works out which scroll a morphable part uses, and keeps morph skill selections consistent with
 * whether a part actually has a morph. ResolveScrollName checks three sources in order: the part's
 * own scroll entries, then the fixed seasonal table, then a special-type fallback. ClearMorph
 * resets a live Part. NormalizeTeamSkills applies the same skill-index rule to saved team strings.
 * Both treat skill index 4 as the morph selection and 0 as its replacement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MorphExtractionHelper {

    public const int ShardCost = 200000;

    // Seasonal part-ids pinned to their one scroll. partId -> scroll.
    private static readonly Dictionary<string, string> SeasonalScrollByPartId =
        new Dictionary<string, string>(StringComparer.Ordinal) {
            { "horn-icy-thorn", "Winter Morph Scroll" },
            { "horn-glacier-helm", "Winter Morph Scroll" },
            { "horn-frost-fanghorn", "Winter Morph Scroll" },
            { "horn-frozen-maw", "Winter Morph Scroll" },
            { "horn-frosty-fin", "Winter Morph Scroll" },
            { "horn-snow-feather", "Winter Morph Scroll" },
            { "tail-vine-spike", "Elder Morph Scroll" },
            { "tail-ironhide", "Elder Morph Scroll" },
            { "tail-feral-lash", "Elder Morph Scroll" },
            { "tail-chitin-snap", "Elder Morph Scroll" },
            { "tail-spiral-hook", "Elder Morph Scroll" },
            { "tail-skyplume", "Elder Morph Scroll" },
            { "ears-blessed-sprout", "Divine Morph Scroll" },
            { "ears-golden-frill", "Divine Morph Scroll" },
            { "ears-lion-ear", "Divine Morph Scroll" },
            { "ears-radiant-feeler", "Divine Morph Scroll" },
            { "ears-pearly-gill", "Divine Morph Scroll" },
            { "ears-shiny-wing", "Divine Morph Scroll" },
            { "eyes-cinderoot-gaze", "Infernal Morph Scroll" },
            { "eyes-magma-eyes", "Infernal Morph Scroll" },
            { "eyes-rage-glare", "Infernal Morph Scroll" },
            { "eyes-ember-ocelli", "Infernal Morph Scroll" },
            { "eyes-seafire-pearl", "Infernal Morph Scroll" },
            { "eyes-phoenix-vision", "Infernal Morph Scroll" },
            { "mouth-moonpetal", "Aether Morph Scroll" },
            { "mouth-shedfang", "Aether Morph Scroll" },
            { "mouth-sunhowl", "Aether Morph Scroll" },
            { "mouth-sunsting", "Aether Morph Scroll" },
            { "mouth-starleech", "Aether Morph Scroll" },
            { "mouth-starwhistle", "Aether Morph Scroll" },
            { "back-grovewarden", "Verdant Morph Scroll" },
            { "back-mosshide", "Verdant Morph Scroll" },
            { "back-sunbriar", "Verdant Morph Scroll" },
            { "back-pollenspire", "Verdant Morph Scroll" },
            { "back-lotuswake", "Verdant Morph Scroll" },
            { "back-seedglider", "Verdant Morph Scroll" },
        };

    // Returns the scroll name that applies to the part, or null when it
    // cannot be resolved unambiguously.
    public static string ResolveScrollName(PartBase part, IEnumerable<ScrollBaseObj> scrolls) {
        if (part == null || string.IsNullOrWhiteSpace(part.partId)) {
            return null;
        }

        // Collect this part's own scroll names, ignoring empty names.
        var names = new HashSet<string>(StringComparer.Ordinal);
        if (scrolls != null) {
            foreach (ScrollBaseObj scroll in scrolls) {
                // Scrolls match the part only by exact partId, and null entries are skipped.
                // Several rows with the same name count once in the ordinal set.
                if (scroll == null || scroll.partId != part.partId) {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(scroll.name)) {
                    continue;
                }
                names.Add(scroll.name);
            }
        }

        // Two or more distinct names is ambiguous.
        if (names.Count > 1) {
            return null;
        }

        // A seasonal part-id is pinned to its one scroll, unless the part
        // names a different one.
        if (SeasonalScrollByPartId.TryGetValue(part.partId, out string pinned)) {
            // Example: horn-icy-thorn with no named scrolls, or with only a Winter Morph Scroll
            // entry, resolves to Winter Morph Scroll. If its only entry names another scroll, the
            // conflict yields null.
            if (names.Count == 0 || names.Contains(pinned)) {
                return pinned;
            }
            return null;
        }

        // Take the zero-or-one remaining name, or none.
        string distinctName = null;
        // By this point names holds at most one element, so the loop just reads it out of the set.
        foreach (string name in names) {
            distinctName = name;
            break;
        }
        if (distinctName != null) {
            return distinctName;
        }

        // With no named scroll, the listed special types fall back to the generic Morph Scroll.
        // Any other type, including null, resolves to null.
        switch (part.specialType) {
            case "Morph":
            case "Normal":
            case "Mystic":
            case "Summer":
            case "Christmas":
            case "Bionic":
            case "Chimera":
            case "Japan":
                return "Morph Scroll";
        }
        return null;
    }

    // Clears the morph and returns a morph skill index to the base one.
    public static void ClearMorph(Part part) {
        // The morph id and the morph skill index are reset together, so a part never keeps the
        // morph selection without a morph part. calculated and axieSkill are reset alongside, so
        // these derived fields do not keep values from before the clear.
        part.morphPartId = null;
        if (part.skillIndex == 4) {
            part.skillIndex = 0;
        }
        part.calculated = false;
        part.axieSkill = null;
    }

    // Rewrites a comma-joined team skill string in lockstep with a
    // comma-joined axie-id list; a morph selection on a part without a morph
    // is reset to the base skill index, keeping its level.
    public static string NormalizeTeamSkills(string skills, string axieIds, Func<string, Axie> findAxie) {
        if (string.IsNullOrEmpty(skills) || string.IsNullOrEmpty(axieIds)) {
            return skills;
        }

        string[] skillItems = skills.Split(',');
        string[] axieIdItems = axieIds.Split(',');
        // Example: three skill items against two axie ids processes the first two items, and the
        // third is copied through unchanged in the final join.
        int length = Mathf.Min(skillItems.Length, axieIdItems.Length);
        for (int itemIndex = 0; itemIndex < length; itemIndex++) {
            Axie axie = findAxie(axieIdItems[itemIndex]);
            // Items are left exactly as given when their axie cannot be found or their part-skill
            // count differs from the axie's part count, because part positions could not be
            // paired.
            if (axie == null || axie.parts == null) {
                continue;
            }

            string[] partSkills = skillItems[itemIndex].Split(':');
            if (partSkills.Length != axie.parts.Length) {
                continue;
            }

            for (int partIndex = 0; partIndex < partSkills.Length; partIndex++) {
                // Each colon-separated entry is decoded into a skill index and a level. The morph
                // index is swapped for 0 only when the part at the same position has no morph id,
                // and Encode keeps the decoded level.
                SkillSelectionToken token = SkillSelectionCodec.Decode(partSkills[partIndex]);
                if (token.skillIndex == 4
                    && string.IsNullOrWhiteSpace(axie.parts[partIndex].morphPartId)) {
                    partSkills[partIndex] = SkillSelectionCodec.Encode(0, token.levelIndex);
                }
            }
            // Rejoining with the same separators keeps item and part positions aligned with the
            // axie-id list.
            skillItems[itemIndex] = string.Join(":", partSkills);
        }
        return string.Join(",", skillItems);
    }
}
