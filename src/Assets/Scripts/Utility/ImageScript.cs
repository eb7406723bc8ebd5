/*
 * Keeps decoded sprites in memory, keyed first by pool name and then by file name, and fills the
 * local pool either lazily from disk or from a coroutine download. GetSpriteFromPool looks in
 * memory first and only then reads the file for the local pool. LoadAndAddToSpritePool writes the
 * file before decoding, so a later lookup can still find it on disk. Both paths decode through
 * CreateSprite and cache through AddToSpritePool.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Named pools of downloaded sprites. The "local" pool is backed by the image files
// kept under Application.persistentDataPath.
public static class ImageScript
{
    private const string LOCAL_POOL = "local";

    private static readonly Dictionary<string, Dictionary<string, Sprite>> spritePools = new Dictionary<string, Dictionary<string, Sprite>>();

    public static Sprite GetSpriteFromPool(string fileName, string poolName)
    {
        Dictionary<string, Sprite> spritePool;
        Sprite sprite;
        if (spritePools.TryGetValue(poolName, out spritePool) && spritePool.TryGetValue(fileName, out sprite))
        {
            return sprite;
        }

        // Pools other than "local" have no disk fallback, so a miss there returns null.
        if (poolName.Equals(LOCAL_POOL) && ImageOnDirectory(fileName))
        {
            sprite = CreateSprite(File.ReadAllBytes(GetLocalPathFromName(fileName)));
            // A file that cannot be decoded gives null and is not cached, so each later call reads
            // and decodes it again.
            if (sprite != null)
            {
                AddToSpritePool(LOCAL_POOL, fileName, sprite);
            }
            return sprite;
        }

        return null;
    }

    public static bool ImageOnDirectory(string fileName)
    {
        return File.Exists(GetLocalPathFromName(fileName));
    }

    public static string GetLocalPathFromName(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    // Downloads the image, saves it on disk under fileName and adds its sprite to the "local" pool.
    // An SVG is only saved: there is no SVG rasteriser at run time, so it gives no sprite.
    public static IEnumerator LoadAndAddToSpritePool(string url, string fileName, Image targetImage, bool isSVG = false)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error Loading [" + url + "] Msg: " + webRequest.error);
                yield break;
            }

            byte[] imageBytes = webRequest.downloadHandler.data;
            string localPath = GetLocalPathFromName(fileName);
            // Creates any subfolders named in fileName so that the write does not fail.
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            File.WriteAllBytes(localPath, imageBytes);

            if (isSVG)
            {
                yield break;
            }

            Sprite sprite = CreateSprite(imageBytes);
            if (sprite == null)
            {
                Debug.LogError("Error Loading [" + url + "] Msg: not a PNG or JPEG image");
                yield break;
            }

            AddToSpritePool(LOCAL_POOL, fileName, sprite);
            if (targetImage != null)
            {
                targetImage.sprite = sprite;
            }
        }
    }

    private static void AddToSpritePool(string poolName, string fileName, Sprite sprite)
    {
        Dictionary<string, Sprite> spritePool;
        if (!spritePools.TryGetValue(poolName, out spritePool))
        {
            spritePool = new Dictionary<string, Sprite>();
            spritePools.Add(poolName, spritePool);
        }
        // Assigning through the indexer replaces an earlier sprite under the same name, where Add
        // would throw.
        spritePool[fileName] = sprite;
    }

    private static Sprite CreateSprite(byte[] imageBytes)
    {
        // LoadImage replaces the texture's size and contents with those of the decoded image, so
        // the starting 2x2 size does not matter.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!texture.LoadImage(imageBytes, false))
        {
            return null;
        }

        Rect rect = new Rect(0, 0, texture.width, texture.height);
        Vector2 pivot = new Vector2(0.5f, 0.5f);
        // At 100 pixels per unit with a centred pivot, a 200x100 image becomes a 2x1-unit sprite.
        return Sprite.Create(texture, rect, pivot, 100);
    }
}
