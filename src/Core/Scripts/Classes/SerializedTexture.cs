/*
 * Holds a texture's width, height and byte data as serializable fields.
 */
using UnityEngine;

[System.Serializable]
public class SerializedTexture
{
    [SerializeField] public int width;
    [SerializeField] public int height;
    [SerializeField] public byte[] bytes;
}
