using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using BepInEx;
using ProjectM;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DisableEffect.Tests;

// Drives the plug-in as the loader and the game do. Each Run is a fresh start of the game: the
// plug-in and the stand-ins are loaded anew in a context of their own, so no static state is
// carried from one run to the next, and runs can share a config folder as two starts would.
internal static class Game
{
    private static readonly string[] Own = { "DisableEffect", "Stubs", "DisableEffect.Tests" };

    private sealed class Start : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name) =>
            Array.IndexOf(Own, name.Name) < 0 ? null : LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
    }

    /// <summary>Runs body (a lambda that captures nothing) in a fresh start; returns the config folder.</summary>
    public static string Run(Action<string> body, string dir = null)
    {
        dir ??= Directory.CreateTempSubdirectory("disableeffect").FullName;
        var m = body.Method;
        var type = new Start().LoadFromAssemblyPath(typeof(Game).Assembly.Location).GetType(m.DeclaringType.FullName);
        try { type.GetMethod(m.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(m.IsStatic ? null : Activator.CreateInstance(type, true), new object[] { dir }); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        return dir;
    }

    /// <summary>Writes the config lines (under their "[Section]" lines), loads the plug-in and plays a second.</summary>
    public static List<string> Load(string dir, params string[] config)
    {
        File.WriteAllLines(Path.Combine(dir, "local.disableeffect.cfg"), config);
        Paths.ConfigPath = dir;
        var log = new List<string>();
        var plugin = new Plugin();
        plugin.Log.LogEvent += (_, e) => log.Add(e.Level + " " + e.Data);
        plugin.Load();
        Engine.Run(1f);
        return log;
    }

    public static void Rules(string dir, params string[] lines) =>
        File.WriteAllLines(Path.Combine(dir, "local.disableeffect.rules.txt"), lines);

    public static string[] SavedRules(string dir)
    {
        var path = Path.Combine(dir, "local.disableeffect.rules.txt");
        return File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>();
    }

    /// <summary>Makes the objects of the path and a particle system with its renderer on the last.</summary>
    public static ParticleSystemRenderer Spawn(string path, string shader = "Particles/Standard", string tag = null, bool hitCircle = false)
    {
        GameObject go = null;
        foreach (var name in path.Split('/'))
        {
            var parent = go;
            go = new GameObject(name);
            if (parent != null) go.transform.parent = parent.transform;
            else if (tag != null) go.tag = tag;
            if (parent == null && hitCircle) go.AddComponent<HitCircleParticleComponent>();
        }
        go.AddComponent<ParticleSystem>();
        var r = go.AddComponent<ParticleSystemRenderer>();
        r.sharedMaterial = new Material(Shader.Find(shader));
        return r;
    }

    public static void Press(Key key) { Engine.Press(key); Engine.Frame(); }

    /// <summary>Clicks the menu's buttons or toggles by their text, a frame each.</summary>
    public static void Menu(params string[] texts)
    {
        foreach (var t in texts) { GUI.Click(t); Engine.Frame(); }
    }

    /// <summary>Opens the menu, ticks the entries of a category to hide them, and closes it.</summary>
    public static void Tick(string category, params string[] entries)
    {
        Press(Key.F9);
        Menu(category);
        Menu(entries);
        Press(Key.Escape);
    }

    /// <summary>Presses a cast key, the effect shows up, and a few scans pass.</summary>
    public static ParticleSystemRenderer Cast(string path)
    {
        Press(Key.Q);
        var r = Spawn(path);
        Engine.Run(0.5f);
        return r;
    }
}
