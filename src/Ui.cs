/*
 * Draw lays out the whole menu anew on each call at fixed pixel positions. The only state kept
 * between calls is the static open flag, the selected category, the scroll offset and the text
 * style. Every control compares what it drew with the current value and calls Controller only when
 * the two differ, so the menu itself writes no setting. SetOpen and HandleKeys change only the
 * open flag, which IsOpen reports.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DisableEffect;

// The effects menu: hiding on/off and the protect options at the top, the two keys, the nine
// categories on the left and the selected category's effects on the right, each with a tick for
// hiding it. Every change goes through Controller, which refuses what must stay visible.
internal static class Ui
{
    private static bool _open;
    private static int _cat;
    private static Vector2 _scroll;
    private static GUIStyle _small;

    internal static bool IsOpen => _open;

    internal static void SetOpen(bool open) => _open = open;

    // While open the menu owns the keyboard; Esc closes it.
    internal static void HandleKeys(Keyboard kb)
    {
        if (kb.escapeKey.wasPressedThisFrame) _open = false;
    }

    internal static void Draw()
    {
        // The style is built once, on the first Draw, and reused after that.
        if (_small == null) { _small = new GUIStyle { fontSize = 13, wordWrap = true, normal = { textColor = Color.white } }; }
        // The 900 pixel box is centred: on a 1920 pixel wide screen left is (1920 - 900) / 2 + 10
        // = 520, and the box starts 10 pixels further left.
        float w = 900, h = 680, left = (Screen.width - w) / 2f + 10, top = 30;
        GUI.Box(new Rect(left - 10, top, w, h), "Disable effect");
        float y = top + 25;

        if (GUI.Button(new Rect(left, y, 200, 24), Plugin.Enabled.Value ? "Hiding is ON" : "Hiding is OFF")) Controller.ToggleEnabled();
        Option(new Rect(left + 210, y, 160, 24), Plugin.KeepIndicators, "Keep indicators visible");
        Option(new Rect(left + 380, y, 160, 24), Plugin.KeepProjectiles, "Keep projectiles visible");
        Option(new Rect(left + 550, y, 150, 24), Plugin.KeepBarriers, "Keep barriers visible");
        Option(new Rect(left + 710, y, 170, 24), Plugin.OnlyHideSpellsYouCast, "Only hide spells you cast");
        y += 30;

        KeyRow(new Rect(left, y, 430, 24), Plugin.MenuKey, "menu key");
        KeyRow(new Rect(left + 440, y, 430, 24), Plugin.ToggleKey, "toggle key");
        y += 30;
        if (Controller.Listening) { GUI.Label(new Rect(left, y, 430, 24), "Waiting for a key (Esc cancels)", _small); }
        // The row is reserved whether or not a key is being listened for, so the categories below
        // don't shift.
        y += 30;

        for (int i = 0; i < Controller.Categories.Length; i++)
        {
            Controller.Counts(i, out var hidden, out var total);
            var r = new Rect(left, y + i * 28, 170, 24);
            // The toggles act as radio buttons: only a click on a different category changes the
            // selection and sends its list back to the top.
            if (GUI.Toggle(r, _cat == i, Controller.Categories[i]) && _cat != i) { _cat = i; _scroll = new Vector2(0, 0); }
            GUI.Label(new Rect(left + 175, r.y, 70, 24), hidden + " / " + total + " hidden", _small);
        }

        float x = left + 250, lw = w - 270;
        if (GUI.Button(new Rect(x, y, 120, 24), "Hide all")) Controller.SetCategoryHidden(_cat, true);
        if (GUI.Button(new Rect(x + 130, y, 120, 24), "Show all")) Controller.SetCategoryHidden(_cat, false);

        // A category can hold hundreds of entries, so they sit in a scrolled list, one 70 pixel row each.
        var entries = Controller.EntriesOf(_cat);
        const float row = 70;
        // The content has one row per entry, so 200 entries give a list 14000 pixels tall; the
        // view fills the box down to 40 pixels above its bottom.
        _scroll = GUI.BeginScrollView(new Rect(x, y + 30, lw, top + h - y - 70), _scroll, new Rect(0, 0, lw - 20, entries.Count * row));
        for (int i = 0; i < entries.Count; i++)
        {
            var e = entries[i];
            float ry = i * row;
            var icon = Icons.For(e);
            if (icon != null) GUI.DrawTexture(new Rect(0, ry, 64, 64), icon);
            // A toggle differs from e.Hide only when clicked, so ToggleEntry runs once per click.
            if (GUI.Toggle(new Rect(70, ry, 300, 22), e.Hide, e.Name) != e.Hide) Controller.ToggleEntry(e);
            GUI.Label(new Rect(380, ry, lw - 400, 22), Controller.TagsOf(e), _small);
            // Empty Sample and Why parts are left out, which gives, for example, "3 live" on its
            // own.
            var seen = e.Live + " live" + (e.Sample.Length > 0 ? ", seen at " + e.Sample : "") + (e.Why.Length > 0 ? " (" + e.Why + ")" : "");
            GUI.Label(new Rect(70, ry + 22, lw - 90, 44), seen, _small);
        }
        GUI.EndScrollView();

        if (Controller.Message != null) GUI.Label(new Rect(left, top + h - 32, w - 20, 24), Controller.Message, _small);
    }

    private static void Option(Rect r, ConfigEntry<bool> option, string label)
    {
        if (GUI.Toggle(r, option.Value, label) != option.Value) Controller.Flip(option);
    }

    private static void KeyRow(Rect r, ConfigEntry<string> key, string label)
    {
        GUI.Label(new Rect(r.x, r.y, 200, r.height), "Current " + label + ": " + key.Value, _small);
        if (GUI.Button(new Rect(r.x + 210, r.y, r.width - 210, r.height), "Change " + label)) Controller.StartListening(key, label);
    }
}
