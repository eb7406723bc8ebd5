/*
 * Serializable pairing of a ctaTarget string with a UI RectTransform.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
public class QuestGuidanceTargetBinding {
    public string ctaTarget;
    public RectTransform target;
}
