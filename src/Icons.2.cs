using System;
using System.Collections.Generic;
using UnityEngine;

namespace DisableEffect;

/// <summary>
///     The game's own 64x64 icons (the ones in the SCT panel). Embedded raw RGBA, taken out of the
///     client assets, so nothing new needs to be written into the game.
/// </summary>
internal static class Icons
{
    private const int Size = 64;

    private static readonly Dictionary<string, Texture2D> Cache = new();

    internal static Texture2D For(Entry e)
    {
        // Only spell entries with a "spell:" id get an icon; every other entry draws without one.
        if (!e.IsSpell || !e.Id.StartsWith("spell:", StringComparison.Ordinal)) return null;
        var key = SpellDb.Normalize(e.Id);                  // "spell:chaos/veilofchaos" -> "spellchaosveilofchaos"

        if (Cache.TryGetValue(key, out var cached)) return cached;
        // A null result is cached too, so a missing or broken resource is looked up only once per
        // key.
        return Cache[key] = Load(key);
    }

    private static Texture2D Load(string key)
    {
        try
        {
            using var stream = typeof(Icons).Assembly.GetManifestResourceStream(
                                   "DisableEffect.Icons." + key + ".rgba");
            if (stream == null) return null;

            // 64 * 64 pixels * 4 bytes (RGBA) = 16384 bytes.
            var bytes = new byte[Size * Size * 4];
            var total = 0;
            // Read may return fewer bytes than asked for, so keep reading until the buffer is full
            // or the stream ends.
            while (total < bytes.Length)
            {
                var read = stream.Read(bytes, total, bytes.Length - total);
                if (read <= 0) break;
                total += read;
            }

            // A short resource gives no icon rather than a partly filled one.
            if (total != bytes.Length) return null;

            var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, 1, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            try
            {
                tex.LoadRawTextureData(bytes);        // rows as stored, no flipping
            }
            catch (Exception)
            {
                // raw upload failed: feed it pixel by pixel
                for (var y = 0; y < Size; y++)
                {
                    for (var x = 0; x < Size; x++)
                    {
                        // Byte offset of pixel (x, y); for example x = 1, y = 2 gives (2 * 64 + 1)
                        // * 4 = 516.
                        var i = (y * Size + x) * 4;
                        tex.SetPixel(x, y, new Color(bytes[i] / 255f, bytes[i + 1] / 255f,
                                                     bytes[i + 2] / 255f, bytes[i + 3] / 255f));
                    }
                }
            }

            // Needed on both paths to upload the pixels to the GPU.
            tex.Apply();
            return tex;
        }
        catch (Exception ex)
        {
            Controller.Fail("icon " + key, ex);
            return null;
        }
    }
}
