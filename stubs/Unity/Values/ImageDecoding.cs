// Stand-in helper for Unity's image import (Unity engine): decodes PNG/JPEG bytes into bottom-up Color32 rows with StbImageSharp.
using System;
using StbImageSharp;

namespace UnityEngine
{
    internal static class ImageDecoding
    {
        // Unity keeps texture rows bottom-up: pixel 0 is the lower-left corner.
        internal static bool TryDecode(byte[] bytes, out int width, out int height, out Color32[] pixels)
        {
            width = 0;
            height = 0;
            pixels = null;
            if (bytes == null || bytes.Length == 0)
            {
                return false;
            }

            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Width <= 0 || image.Height <= 0)
            {
                return false;
            }

            width = image.Width;
            height = image.Height;
            pixels = new Color32[width * height];
            byte[] data = image.Data;
            for (int row = 0; row < height; row++)
            {
                int source = row * width * 4;
                int target = (height - 1 - row) * width;
                for (int column = 0; column < width; column++, source += 4)
                {
                    pixels[target + column] = new Color32(data[source], data[source + 1], data[source + 2], data[source + 3]);
                }
            }
            return true;
        }
    }
}
