/*
 * Turns a spell Entry into a cached 64x64 texture read from an embedded resource. For filters out
 * non-spells, normalizes the id with SpellDb.Normalize and looks in Cache. On a miss, Load reads
 * the raw bytes, builds an RGBA32 texture and uploads it. The result, including null, is stored,
 * so each key is loaded at most once.
 */
using System.Collections.Generic;
using System.IO;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace DisableEffect
{
    // Small 64x64 spell art for the window: one embedded resource per spell,
    // 16384 bytes of raw RGBA32 pixels.
    internal static class Icons
    {
        private const int Size = 64;
        private static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

        internal static Texture2D For(Entry e)
        {
            if (!e.IsSpell || !e.Id.StartsWith("spell:", System.StringComparison.Ordinal)) return null;
            // The key doubles as the resource name: "spell:blood/Veil of Blood" becomes
            // "spellbloodveilofblood", read from "DisableEffect.Icons.spellbloodveilofblood.rgba".
            string key = SpellDb.Normalize(e.Id);
            Texture2D tex;
            if (Cache.TryGetValue(key, out tex)) return tex;
            tex = Load(key);
            Cache[key] = tex;   // missing art is cached as null so nothing retries every frame
            return tex;
        }

        private static Texture2D Load(string key)
        {
            try
            {
                using (Stream s = typeof(Icons).Assembly.GetManifestResourceStream("DisableEffect.Icons." + key + ".rgba"))
                {
                    if (s == null) return null;
                    byte[] raw = new byte[Size * Size * 4];
                    int n = 0;
                    while (n < raw.Length)                   // one Read is allowed to return less, so accumulate
                    {
                        int r = s.Read(raw, n, raw.Length - n);
                        if (r <= 0) break;
                        n += r;
                    }
                    if (n != raw.Length) return null;        // an icon file that came back short is no icon at all

                    var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, 1, false);
                    tex.hideFlags = HideFlags.HideAndDontSave;  // scene changes must not take a cached icon with them
                    // If the raw load fails, fall back to writing the pixels one by one.
                    try { tex.LoadRawTextureData((Il2CppStructArray<byte>)raw); }
                    catch (System.Exception) { SetPixels(tex, raw); }
                    // Apply uploads the CPU-side pixels, which is needed after both
                    // LoadRawTextureData and SetPixel.
                    tex.Apply();
                    return tex;
                }
            }
            catch (System.Exception ex)
            {
                // Any failure in reading or building is reported with the key and becomes null,
                // which For then caches, so a broken icon is tried only once.
                Controller.Fail("icon " + key, ex);
                return null;
            }
        }

        private static void SetPixels(Texture2D tex, byte[] raw)
        {
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    // Each pixel is four bytes, stored row by row: x=1, y=2 starts at (2*64+1)*4 =
                    // 516.
                    int o = (y * Size + x) * 4;
                    tex.SetPixel(x, y, new Color(raw[o] / 255f, raw[o + 1] / 255f, raw[o + 2] / 255f, raw[o + 3] / 255f));
                }
        }
    }
}
