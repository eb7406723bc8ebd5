/*
 * Parses JSON that is an array, a single object, empty or the literal null into a list, and never
 * returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ProgressionJsonHelper {
    public static List<T> FromJsonArray<T>(string json) {
        List<T> list = new List<T>();
        if (string.IsNullOrEmpty(json)) {
            return list;
        }

        string trimmed = json.Trim();
        if (string.IsNullOrEmpty(trimmed) || trimmed.Equals("null", StringComparison.OrdinalIgnoreCase)) {
            return list;
        }

        try {
            if (trimmed.StartsWith("[")) {
                // JsonUtility cannot read a top-level array, so the array is wrapped as the items
                // field of JsonArrayWrapper, whose field name must match that key.
                JsonArrayWrapper<T> wrapper = JsonUtility.FromJson<JsonArrayWrapper<T>>("{\"items\":" + trimmed + "}");
                return wrapper != null && wrapper.items != null ? wrapper.items : list;
            }

            if (trimmed.StartsWith("{")) {
                T item = JsonUtility.FromJson<T>(trimmed);
                if (item != null) {
                    list.Add(item);
                }
            }
        }
        catch (Exception exception) {
            // Parse errors are logged and return the empty list, as does input starting with
            // anything other than [ or {.
            Debug.LogWarning("Progression JSON parse failed: " + exception.Message);
        }

        return list;
    }

    [Serializable]
    private class JsonArrayWrapper<T> {
        public List<T> items;
    }
}
