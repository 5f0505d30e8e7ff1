// Plays the loader's part: points BepInEx's config folder at the argument, loads the plug-in, then
// runs frames of the stand-in engine while it reads commands from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using DisableEffect;
using ProjectM;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;
using Object = UnityEngine.Object;

Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
Directory.CreateDirectory(Paths.ConfigPath);
new Plugin().Load();
Engine.Frame();

var objects = new Dictionary<string, GameObject>();
var effects = new Dictionary<string, Component>();   // path -> the renderer or VisualEffect that shows it
string line;
while ((line = Console.ReadLine()) != null)
{
    var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith("#")) continue;
    switch (w[0])
    {
        case "spawn":
            GameObject parent = null, go = null;
            var path = "";
            // Each prefix of the slash path is looked up first, so spawning VFX/Bolt and then
            // VFX/Nova gives both the same VFX parent; a destroyed object compares equal to null
            // and is made anew.
            foreach (var name in w[1].Split('/'))
            {
                path += (path.Length > 0 ? "/" : "") + name;
                if (!objects.TryGetValue(path, out go) || go == null)
                {
                    objects[path] = go = new GameObject(name);
                    if (parent != null) go.transform.parent = parent.transform;
                }
                parent = go;
            }
            // The npc tag and the hit-circle component go on the path's first object, while the
            // effect goes on its last.
            var first = objects[w[1].Split('/')[0]];
            var shader = Array.IndexOf(w, "shader") is var s and > 0 ? w[s + 1] : "Particles/Standard";
            if (Array.IndexOf(w, "npc") > 0) first.tag = "NPC";
            if (Array.IndexOf(w, "hitcircle") > 0) first.AddComponent<HitCircleParticleComponent>();
            if (Array.IndexOf(w, "vfx") > 0) effects[w[1]] = go.AddComponent<VisualEffect>();
            else
            {
                go.AddComponent<ParticleSystem>();
                var r = go.AddComponent<ParticleSystemRenderer>();
                r.sharedMaterial = new Material(Shader.Find(shader)) { name = go.name + " material" };
                effects[w[1]] = r;
            }
            break;
        case "destroy":
            // Destroy also kills the object's children, and show then skips their effects because
            // they compare equal to null.
            if (objects.TryGetValue(w[1], out var gone)) Object.Destroy(gone);
            break;
        case "press":
            Engine.Press(Enum.Parse<Key>(w[1], true));
            Engine.Frame();
            break;
        case "click":
            Engine.Click();
            Engine.Frame();
            break;
        case "ui":
            // Everything after "ui " is the text to click, so it may contain spaces, as in ui Hide
            // all.
            GUI.Click(line.Trim().Substring(3));
            Engine.Frame();
            break;
        case "wait":
            Engine.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
            break;
        case "show":
            foreach (var kv in effects)
            {
                if (kv.Value == null) continue;
                var shown = kv.Value is Renderer r ? r.enabled : ((Behaviour)kv.Value).enabled;
                Console.WriteLine((shown ? "shown   " : "hidden  ") + kv.Key);
            }
            Console.WriteLine("screen: " + string.Join(" | ", GUI.Texts));
            break;
        default:
            Console.WriteLine("unknown command: " + w[0]);
            break;
    }
}
