/*
 * Decodes one QR code from a Unity pixel array through progressively heavier passes. The pixels
 * are composited onto white into a reused RGB24 buffer for the shared ZXing reader. In
 * reject-multiple mode that buffer is then inverted and retried. Last, centred square crops are
 * resampled, contrast-stretched and padded. Decode keeps the caller's array in a field for the
 * fallback sampler and clears it on exit, and all buffers are instance fields, so one instance
 * serves one call at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZXing;
using ZXing.Common;

public sealed class QrImageDecoder
{
    private static readonly float[] SkyMavisFallbackCropScales = { 1f, 0.8f, 0.6f };
    /// <summary>
    /// Fallback output side; with the border on both sides the reader gets a 808 + 2 × 96 = 1000
    /// pixel square, which is 3,000,000 RGB bytes.
    /// </summary>
    private const int SkyMavisFallbackImageSize = 808;
    private const int SkyMavisFallbackBorderSize = 96;

    private readonly BarcodeReaderGeneric barcodeReader;

    /// <summary>
    /// Set only during Decode so the bicubic sampler can read the caller's pixels.
    /// </summary>
    private Color32[] pixelBuffer;
    private byte[] rgbBuffer;
    private byte[] fallbackLuminanceBuffer;
    private byte[] fallbackRgbBuffer;

    public QrImageDecoder()
    {
        barcodeReader = new BarcodeReaderGeneric
        {
            AutoRotate = true,
            TryInverted = true,
            Options = new DecodingOptions
            {
                PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.QR_CODE
                },
                TryHarder = true
            }
        };
    }

    /// <summary>
    /// Returns null when every pass fails. Throws ArgumentException unless the array length equals
    /// width × height, computed in long so large sizes cannot wrap. With rejectMultiple, finding
    /// several codes throws InvalidDataException, and all working buffers are zeroed afterwards.
    /// </summary>
    public Result Decode(Color32[] pixels, int width, int height, bool rejectMultiple = false)
    {
        if (pixels == null || width <= 0 || height <= 0 || (long)width * height != pixels.Length)
        {
            throw new ArgumentException("Invalid QR image dimensions.");
        }

        pixelBuffer = pixels;
        int rgbLength = checked(width * height * 3);
        if (rgbBuffer == null || rgbBuffer.Length != rgbLength)
        {
            rgbBuffer = new byte[rgbLength];
        }

        try
        {
            // Composites over white so transparent areas read as background: a black pixel at
            // alpha 128 becomes (255 × 127) / 255 = 127 per channel, and alpha 0 gives 255.
            for (int pixelIndex = 0, rgbIndex = 0; pixelIndex < pixels.Length; pixelIndex++, rgbIndex += 3)
            {
                Color32 color = pixels[pixelIndex];
                rgbBuffer[rgbIndex] = (byte)((color.r * color.a + 255 * (255 - color.a)) / 255);
                rgbBuffer[rgbIndex + 1] = (byte)((color.g * color.a + 255 * (255 - color.a)) / 255);
                rgbBuffer[rgbIndex + 2] = (byte)((color.b * color.a + 255 * (255 - color.a)) / 255);
            }

            Result result = DecodeRgb(width, height, rejectMultiple);
            if (result != null)
            {
                return result;
            }

            // Inverts rgbBuffer in place; the fallback below reads pixelBuffer instead, so it
            // still sees the original image.
            if (rejectMultiple)
            {
                for (int i = 0; i < rgbBuffer.Length; i++)
                {
                    rgbBuffer[i] = (byte)(255 - rgbBuffer[i]);
                }

                result = DecodeRgb(width, height, true);
                if (result != null)
                {
                    return result;
                }
            }

            return DecodeWithSkyMavisFallback(width, height);
        }
        finally
        {
            // Runs on every exit, including exceptions, so the caller's array is never held past
            // this call.
            pixelBuffer = null;
            if (rejectMultiple)
            {
                Array.Clear(rgbBuffer, 0, rgbBuffer.Length);
                if (fallbackLuminanceBuffer != null)
                {
                    Array.Clear(fallbackLuminanceBuffer, 0, fallbackLuminanceBuffer.Length);
                }
                if (fallbackRgbBuffer != null)
                {
                    Array.Clear(fallbackRgbBuffer, 0, fallbackRgbBuffer.Length);
                }
            }
        }
    }

    /// <summary>
    /// In reject-multiple mode, two or more results throw and exactly one result is returned. A
    /// null or empty result falls through to the plain single Decode, which is the only step
    /// otherwise.
    /// </summary>
    private Result DecodeRgb(int width, int height, bool rejectMultiple)
    {
        if (rejectMultiple)
        {
            Result[] results = barcodeReader.DecodeMultiple(rgbBuffer, width, height, RGBLuminanceSource.BitmapFormat.RGB24);
            if (results != null && results.Length > 1)
            {
                throw new InvalidDataException("More than one QR code was found. Crop the image to one Login QR.");
            }
            if (results != null && results.Length == 1)
            {
                return results[0];
            }
        }

        return barcodeReader.Decode(rgbBuffer, width, height, RGBLuminanceSource.BitmapFormat.RGB24);
    }

    private Result DecodeWithSkyMavisFallback(int sourceWidth, int sourceHeight)
    {
        if (pixelBuffer == null || pixelBuffer.Length == 0)
        {
            return null;
        }

        for (int order = 0; order < SkyMavisFallbackCropScales.Length; order++)
        {
            Result result = DecodePreprocessedCrop(sourceWidth, sourceHeight, SkyMavisFallbackCropScales[order]);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Centred square crop, resampled and stretched: for a 1200 × 900 image at scale 0.8, cropSize
    /// = floor(900 × 0.8) = 720, left = 240 and top = 90. A one-pixel-wide image at scale 0.8 gives
    /// cropSize 0 and returns null.
    /// </summary>
    private Result DecodePreprocessedCrop(int sourceWidth, int sourceHeight, float cropScale)
    {
        int cropSize = Mathf.FloorToInt(Mathf.Min(sourceWidth, sourceHeight) * cropScale);
        if (cropSize <= 0)
        {
            return null;
        }

        int left = Mathf.Max(0, (sourceWidth - cropSize) / 2);
        int top = Mathf.Max(0, (sourceHeight - cropSize) / 2);
        const int output = SkyMavisFallbackImageSize;
        const int border = SkyMavisFallbackBorderSize;
        int paddedSize = output + (border * 2);
        int luminanceLength = output * output;
        int paddedRgbLength = paddedSize * paddedSize * 3;
        if (fallbackLuminanceBuffer == null || fallbackLuminanceBuffer.Length != luminanceLength)
        {
            fallbackLuminanceBuffer = new byte[luminanceLength];
        }
        if (fallbackRgbBuffer == null || fallbackRgbBuffer.Length != paddedRgbLength)
        {
            fallbackRgbBuffer = new byte[paddedRgbLength];
        }

        int min = 255;
        int max = 0;
        for (int y = 0; y < output; y++)
        {
            // Maps output pixel centres onto source pixel centres: with cropSize 720 and top 90, y
            // = 0 lands at 90 + 0.5 × 720 / 808 − 0.5 ≈ 89.95.
            float sourceY = top + ((y + 0.5f) * cropSize / output) - 0.5f;
            for (int x = 0; x < output; x++)
            {
                float sourceX = left + ((x + 0.5f) * cropSize / output) - 0.5f;
                // Bicubic overshoot near sharp edges can leave the 0–255 range, hence the clamp
                // before the byte cast.
                int sample = Mathf.Clamp(Mathf.RoundToInt(SampleBicubicLuminance(sourceX, sourceY, sourceWidth, sourceHeight)), 0, 255);
                fallbackLuminanceBuffer[(y * output) + x] = (byte)sample;
                min = Math.Min(min, sample);
                max = Math.Max(max, sample);
            }
        }

        // Refilled with white on each call so the border is white and no bytes from an earlier
        // crop remain.
        for (int i = 0; i < fallbackRgbBuffer.Length; i++)
        {
            fallbackRgbBuffer[i] = 255;
        }

        int range = max - min;
        for (int y = 0; y < output; y++)
        {
            for (int x = 0; x < output; x++)
            {
                int value = fallbackLuminanceBuffer[(y * output) + x];
                // With min 40, max 240 and value 120, the stretch gives (80 × 255) / 200 = 102. A
                // spread of 8 or less keeps values as they are, which also avoids dividing by a
                // zero range.
                if (range > 8)
                {
                    value = Mathf.Clamp(Mathf.RoundToInt(((value - min) * 255f) / range), 0, 255);
                }

                int destination = (((y + border) * paddedSize) + x + border) * 3;
                byte normalizedValue = (byte)value;
                fallbackRgbBuffer[destination] = normalizedValue;
                fallbackRgbBuffer[destination + 1] = normalizedValue;
                fallbackRgbBuffer[destination + 2] = normalizedValue;
            }
        }

        return barcodeReader.Decode(fallbackRgbBuffer, paddedSize, paddedSize, RGBLuminanceSource.BitmapFormat.RGB24);
    }

    private float SampleBicubicLuminance(float x, float y, int width, int height)
    {
        int floorX = Mathf.FloorToInt(x);
        int floorY = Mathf.FloorToInt(y);
        float tx = x - floorX;
        float ty = y - floorY;
        float row0 = SampleBicubicRow(floorX, floorY - 1, tx, width, height);
        float row1 = SampleBicubicRow(floorX, floorY, tx, width, height);
        float row2 = SampleBicubicRow(floorX, floorY + 1, tx, width, height);
        float row3 = SampleBicubicRow(floorX, floorY + 2, tx, width, height);
        return CubicInterpolate(row0, row1, row2, row3, ty);
    }

    /// <summary>
    /// Coordinates are clamped, so samples beyond an edge repeat the edge pixel.
    /// </summary>
    private float SampleBicubicRow(int ix, int y, float tx, int width, int height)
    {
        float p0 = GetLuminance(Clamp(ix - 1, 0, width - 1), Clamp(y, 0, height - 1), width);
        float p1 = GetLuminance(Clamp(ix, 0, width - 1), Clamp(y, 0, height - 1), width);
        float p2 = GetLuminance(Clamp(ix + 1, 0, width - 1), Clamp(y, 0, height - 1), width);
        float p3 = GetLuminance(Clamp(ix + 2, 0, width - 1), Clamp(y, 0, height - 1), width);
        return CubicInterpolate(p0, p1, p2, p3, tx);
    }

    /// <summary>
    /// Rec. 601 luma of the raw channels; alpha is not applied here.
    /// </summary>
    private float GetLuminance(int x, int y, int width)
    {
        Color32 pixel = pixelBuffer[(y * width) + x];
        return (0.299f * pixel.r) + (0.587f * pixel.g) + (0.114f * pixel.b);
    }

    /// <summary>
    /// Catmull-Rom cubic through p1 at t = 0 and p2 at t = 1: with p0 = p1 = 0 and p2 = p3 = 255, t
    /// = 0.5 gives 127.5.
    /// </summary>
    private static float CubicInterpolate(float p0, float p1, float p2, float p3, float t)
    {
        float a0 = (-0.5f * p0) + (1.5f * p1) - (1.5f * p2) + (0.5f * p3);
        float a1 = p0 - (2.5f * p1) + (2f * p2) - (0.5f * p3);
        float a2 = (-0.5f * p0) + (0.5f * p2);
        return (((a0 * t) + a1) * t + a2) * t + p1;
    }

    private static int Clamp(int value, int min, int max)
    {
        return value < min ? min : value > max ? max : value;
    }
}
