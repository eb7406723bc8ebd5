/*
 * Loads a PNG or JPEG file into Unity pixels under fixed limits, throwing InvalidDataException
 * with user-facing messages. Width and height are read from the header bytes and checked before
 * Unity decodes anything. The decoded size must then match the header, so the limits hold for the
 * pixels actually returned.
 */
using System;
using System.IO;
using UnityEngine;

public static class QrLoginImageFile
{
    /// <summary>
    /// Limits are 10 MiB per file, 8192 pixels per side and 16,777,216 pixels in total.
    /// </summary>
    public const int MaxFileBytes = 10 * 1024 * 1024;
    public const int MaxDimension = 8192;
    public const long MaxPixels = 16L * 1024L * 1024L;

    public static Color32[] LoadPixels(string path, out int width, out int height)
    {
        byte[] bytes = null;
        using (FileStream stream = File.OpenRead(path))
        {
            if (stream.Length <= 0 || stream.Length > MaxFileBytes)
            {
                throw new InvalidDataException("Choose a PNG or JPEG image smaller than 10 MB.");
            }

            bytes = new byte[(int)stream.Length];
            int offset = 0;
            // Read may return fewer bytes than requested, so this loops until the buffer is full;
            // a zero read means the file ended early.
            while (offset < bytes.Length)
            {
                int read = stream.Read(bytes, offset, bytes.Length - offset);
                if (read == 0)
                {
                    throw new InvalidDataException("The image could not be read. Please select it again.");
                }

                offset += read;
            }
        }

        if (!TryGetDimensions(bytes, out width, out height))
        {
            throw new InvalidDataException("Choose a valid PNG or JPEG screenshot.");
        }

        if (!DimensionsAllowed(width, height))
        {
            throw new InvalidDataException("This image is too large. Crop it around the Login QR and try again.");
        }

        // The 2 × 2 size is a placeholder; LoadImage resizes the texture to the decoded image.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        try
        {
            if (!texture.LoadImage(bytes, false) || texture.width != width || texture.height != height)
            {
                throw new InvalidDataException("The image is damaged or unsupported. Please take a new screenshot.");
            }

            return texture.GetPixels32();
        }
        finally
        {
            // Zeroes the file bytes and frees the texture on success or failure; Destroy is not
            // allowed outside play mode, so DestroyImmediate is used there.
            Array.Clear(bytes, 0, bytes.Length);
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(texture);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(texture);
            }
        }
    }

    public static bool DimensionsAllowed(int width, int height)
    {
        // Multiplying in long avoids int overflow: 8192 × 8192 = 67,108,864 fails the pixel limit,
        // while 8192 × 2048 passes.
        return width > 0
            && height > 0
            && width <= MaxDimension
            && height <= MaxDimension
            && (long)width * height <= MaxPixels;
    }

    public static bool TryGetDimensions(byte[] bytes, out int width, out int height)
    {
        width = 0;
        height = 0;
        // 24 bytes covers the PNG signature plus the first chunk's length, type, width and height.
        if (bytes == null || bytes.Length < 24)
        {
            return false;
        }

        if (bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47
            && bytes[4] == 0x0D && bytes[5] == 0x0A && bytes[6] == 0x1A && bytes[7] == 0x0A
            && Read32(bytes, 8) == 13 && bytes[12] == 0x49 && bytes[13] == 0x48 && bytes[14] == 0x44 && bytes[15] == 0x52)
        {
            // Big-endian width and height; Read32 returns a negative int when the top bit is set,
            // which the > 0 check rejects.
            width = Read32(bytes, 16);
            height = Read32(bytes, 20);
            return width > 0 && height > 0;
        }

        if (bytes[0] != 0xFF || bytes[1] != 0xD8)
        {
            return false;
        }

        // JPEG segments each start with 0xFF, possibly followed by extra 0xFF fill bytes, then a
        // marker byte.
        int offset = 2;
        while (offset + 3 < bytes.Length)
        {
            if (bytes[offset++] != 0xFF)
            {
                return false;
            }
            while (offset < bytes.Length && bytes[offset] == 0xFF)
            {
                offset++;
            }
            if (offset >= bytes.Length)
            {
                return false;
            }

            int marker = bytes[offset++];
            // End of image or start of scan before any frame header leaves no dimensions to read.
            if (marker == 0xD9 || marker == 0xDA)
            {
                return false;
            }
            // Standalone markers have no length field, so the walk moves straight to the next
            // marker.
            if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
            {
                continue;
            }
            if (offset + 2 > bytes.Length)
            {
                return false;
            }

            // The big-endian length counts its own two bytes, so offset + length lands on the next
            // segment's 0xFF.
            int length = (bytes[offset] << 8) + bytes[offset + 1];
            if (length < 2 || offset + length > bytes.Length)
            {
                return false;
            }
            // Start-of-frame markers are C0–CF except C4, C8 and CC. Height and width follow the
            // precision byte, and length ≥ 8 keeps those reads inside the segment. A zero height
            // is rejected.
            bool startOfFrame = marker >= 0xC0 && marker <= 0xCF
                && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
            if (startOfFrame)
            {
                if (length < 8)
                {
                    return false;
                }
                height = (bytes[offset + 3] << 8) + bytes[offset + 4];
                width = (bytes[offset + 5] << 8) + bytes[offset + 6];
                return width > 0 && height > 0;
            }
            offset += length;
        }

        return false;
    }

    private static int Read32(byte[] bytes, int i)
    {
        return (bytes[i] << 24) | (bytes[i + 1] << 16) | (bytes[i + 2] << 8) | bytes[i + 3];
    }
}
