// Stand-in for Jotunn.Utils: the plug-in's compatibility attributes and AssetUtils.LoadImage (a small PNG decoder).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace Jotunn.Utils;

/// <summary>
/// Each enum holds only the one member used here, while Jotunn's own enums offer further levels and
/// strictness options.
/// </summary>
public enum CompatibilityLevel { EveryoneMustHaveMod }
public enum VersionStrictness { Minor }
public enum AdminOnlyStrictness { Always }

[AttributeUsage(AttributeTargets.Class)]
public class NetworkCompatibilityAttribute : Attribute
{
    /// <summary>
    /// Both arguments are dropped, so the attribute records nothing here, whereas Jotunn's
    /// attribute keeps them for its client and server version check.
    /// </summary>
    public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) { }
}

[AttributeUsage(AttributeTargets.Class)]
public class SynchronizationModeAttribute : Attribute
{
    /// <summary>
    /// The strictness argument is likewise not stored here.
    /// </summary>
    public SynchronizationModeAttribute(AdminOnlyStrictness strictness) { }
}

public static class AssetUtils
{
    // 8-bit grey/RGB/RGBA non-interlaced PNG → texture with row 0 at the bottom (as Unity); else null.
    public static Texture2D LoadImage(byte[] data)
    {
        try
        {
            return DecodePng(data);
        }
        catch (Exception e) when (e is IOException or InvalidDataException or ArgumentException or IndexOutOfRangeException)
        {
            return null; // truncated or corrupt
        }
    }

    private static Texture2D DecodePng(byte[] data)
    {
        if (data == null || data.Length < 8 || BinaryPrimitives.ReadUInt64BigEndian(data) != 0x89504E470D0A1A0A)
            return null;
        int width = 0, height = 0, channels = 0;
        var zipped = new MemoryStream();
        for (int pos = 8; pos + 8 <= data.Length;)
        {
            int length = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos)), body = pos + 8;
            string type = Encoding.ASCII.GetString(data, pos + 4, 4);
            if (type == "IHDR")
            {
                width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(body));
                height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(body + 4));
                channels = data[body + 9] switch { 0 => 1, 4 => 2, 2 => 3, 6 => 4, _ => 0 }; // by colour type
                if (data[body + 8] != 8 || data[body + 12] != 0 || width <= 0 || height <= 0 || (long)width * height > 1 << 26)
                    return null;
            }
            else if (type == "IDAT")
                zipped.Write(data, body, length);
            else if (type == "IEND")
                break;
            pos = body + length + 4; // past the CRC
        }
        if (channels == 0)
            return null;

        // Each row: a filter type, then bytes predicted from left (a), up (b) and up-left (c).
        int stride = width * channels;
        byte[] raw = new byte[(stride + 1) * height], px = new byte[stride * height];
        zipped.Position = 0;
        using (var zlib = new ZLibStream(zipped, CompressionMode.Decompress))
            zlib.ReadExactly(raw);
        for (int y = 0, i = 0; y < height; y++)
        {
            int filter = raw[y * (stride + 1)];
            for (int x = 0; x < stride; x++, i++)
            {
                int a = x >= channels ? px[i - channels] : 0, b = y > 0 ? px[i - stride] : 0;
                int c = x >= channels && y > 0 ? px[i - stride - channels] : 0;
                int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                int predicted = filter switch
                {
                    0 => 0,
                    1 => a,
                    2 => b,
                    3 => (a + b) / 2,
                    4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
                    _ => throw new InvalidDataException("PNG filter " + filter),
                };
                px[i] = (byte)(raw[y * (stride + 1) + 1 + x] + predicted);
            }
        }

        var colors = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int i = y * stride + x * channels, g = channels < 3 ? 0 : 1;
                float alpha = channels % 2 == 0 ? px[i + channels - 1] / 255f : 1f;
                colors[(height - 1 - y) * width + x] = new Color(px[i] / 255f, px[i + g] / 255f, px[i + 2 * g] / 255f, alpha);
            }
        }
        var texture = new Texture2D(width, height);
        texture.SetPixels(colors);
        texture.Apply();
        return texture;
    }
}
