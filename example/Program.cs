// The example host: loads ZSides from everest.yaml as Everest does, then plays a room script on the stand-in
// game (stubs/Celeste). Run from the mod's folder: `example SCRIPT`, or the script on standard input.
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;

namespace Example;

public static class Program
{
    // The entities a script can add: the game's own, then the mod's [CustomEntity] ids.
    public static readonly Dictionary<string, Func<EntityData, Vector2, Entity>> Entities = new()
    {
        ["player"] = (data, offset) => new Player(data.Position + offset),
        ["fakeWall"] = (data, offset) => new FakeWall(data.Position + offset),
        ["bonfire"] = (data, offset) => new Bonfire(data.Position + offset),
        ["cutsceneNode"] = (data, offset) => new CutsceneNode(data, offset),
        ["eventTrigger"] = (data, offset) => new EventTrigger(data, offset),
    };

    public static void Main(string[] args)
    {
        using TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        // The current directory is taken as the mod's root, so everest.yaml, Dialog and Graphics
        // are looked up relative to where the program is started.
        Run(Directory.GetCurrentDirectory(), script);
    }

    /// <summary>
    /// Registries filled here are static dictionaries, so calling Load again replaces the same keys
    /// rather than adding duplicates.
    /// </summary>
    public static EverestModule Load(string root)
    {
        // Only the first mod entry's DLL is loaded, and the first EverestModule subclass in it
        // becomes the module; if there is none, First throws InvalidOperationException.
        var mods = new Deserializer().Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(Path.Combine(root, "everest.yaml")));
        Assembly assembly = Assembly.LoadFrom(Path.Combine(root, (string)mods[0]["DLL"]));
        var module = (EverestModule)Activator.CreateInstance(assembly.GetTypes().First(t => t.IsSubclassOf(typeof(EverestModule))));
        // These are created from the module's own declared types before Load runs, so Load can
        // already use them; a module that leaves any of these types null makes CreateInstance
        // throw ArgumentNullException.
        module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
        module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
        module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
        module.Load();

        foreach (Type type in assembly.GetTypes())
        {
            // Types without the attribute yield an empty list through the ?. and ?? fallback; an
            // id already registered, built-in ones included, is replaced.
            foreach (string id in type.GetCustomAttribute<CustomEntityAttribute>()?.IDs ?? [])
            {
                // The type needs a public (EntityData, Vector2) constructor, and (EventTrigger,
                // Player, string) for events; a mismatch only throws when a script uses that id.
                Entities[id] = (data, offset) => (Entity)Activator.CreateInstance(type, data, offset);
                Console.WriteLine($"entity {id}");
            }
            foreach (string id in type.GetCustomAttribute<CustomEventAttribute>()?.IDs ?? [])
            {
                EventTrigger.Events[id] = (trigger, player, eventID) => (Entity)Activator.CreateInstance(type, trigger, player, eventID);
                Console.WriteLine($"event {id}");
            }
        }

        string key = null;
        foreach (string line in File.ReadLines(Path.Combine(root, "Dialog/English.txt")).Select(l => l.Trim()))
        {
            // A match starts an entry: "A_B=Hello" stores Hello under A_B, and a following line
            // "world" makes it "Hello world"; blank lines, lines starting with # and lines before
            // the first entry are dropped.
            Match entry = Regex.Match(line, @"^(\w+)=(.*)$");
            if (entry.Success)
            {
                key = entry.Groups[1].Value;
                Dialog.Texts[key] = entry.Groups[2].Value;
            }
            else if (key != null && line.Length > 0 && !line.StartsWith('#'))
            {
                Dialog.Texts[key] = (Dialog.Texts[key] + " " + line).Trim();
            }
        }

        string atlas = Path.Combine(root, "Graphics/Atlases/Gameplay");
        foreach (string file in Directory.EnumerateFiles(atlas, "*.png", SearchOption.AllDirectories))
        {
            byte[] png = File.ReadAllBytes(file);
            // The key is the path under Gameplay without its extension and with forward slashes,
            // so objects/x/on.png becomes objects/x/on on any platform.
            string path = Path.ChangeExtension(Path.GetRelativePath(atlas, file), null).Replace('\\', '/');
            // In a PNG, the width and height are big-endian 32-bit values at bytes 16 and 20,
            // after the 8-byte signature and the IHDR chunk's length and type.
            GFX.Game[path] = new MTexture(path, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        }
        return module;
    }

    public static void Run(string root, TextReader script)
    {
        // Invariant culture makes float.Parse read "0.1" and makes printed numbers use dots
        // whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        EverestModule module = Load(root);
        var level = new Level();
        // Set before any entity exists, since CutsceneNode.Find and CameraTo reach the level only
        // through Engine.Scene.
        Engine.Scene = level;
        // talk and enter index into this list, zero-based, in the order of add lines, not by
        // position in the level.
        var placed = new List<Entity>();
        for (string line; (line = script.ReadLine()) != null;)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // add only queues, so these commands flush first; entities from earlier lines have
            // then had Added and Awake, and the Player lookup finds them. Level.Update flushes for
            // wait.
            if (words[0] is "talk" or "enter" or "render")
            {
                level.UpdateLists();
            }
            Player player = level.Tracker.GetEntity<Player>();
            switch (words[0])
            {
                case "add":
                    // Each word after X Y is split at its first =; a word without = throws
                    // IndexOutOfRangeException and a repeated key throws ArgumentException.
                    var data = new EntityData
                    {
                        Position = new Vector2(float.Parse(words[2]), float.Parse(words[3])),
                        Values = words[4..].Select(w => w.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]),
                    };
                    data.Width = data.Int("width");
                    data.Height = data.Int("height");
                    // An unknown id throws KeyNotFoundException; the offset is zero, so X Y is the
                    // final position.
                    placed.Add(Entities[words[1]](data, Vector2.Zero));
                    level.Add(placed[^1]);
                    break;
                case "foreground":
                    var parallax = new Parallax();
                    parallax.Tags.Add(words[1]);
                    level.Foreground.Backdrops.Add(parallax);
                    break;
                case "flag":
                    level.Session.SetFlag(words[1]);
                    break;
                case "talk":
                    // Only the entity's first TalkComponent is used; without one, a message is
                    // printed instead.
                    var talker = placed[int.Parse(words[1])].Components.OfType<TalkComponent>().FirstOrDefault();
                    if (talker == null)
                    {
                        Console.WriteLine("nothing to talk to");
                    }
                    else
                    {
                        talker.OnTalk(player);
                    }
                    break;
                case "enter":
                    ((Trigger)placed[int.Parse(words[1])]).OnEnter(player);
                    break;
                case "wait":
                    // Seconds become whole frames at 1/60: wait 0.1 gives 6 updates and wait 40
                    // gives 2400; zero or negative values run none.
                    for (int frame = (int)Math.Round(float.Parse(words[1]) / Engine.DeltaTime); frame > 0; frame--)
                    {
                        level.Update();
                    }
                    break;
                case "render":
                    Console.WriteLine($"camera at {level.CameraPosition.ToText()}");
                    foreach (Entity entity in level.Entities)
                    {
                        // A size is printed only for a positive width, and Render runs right after
                        // the entity's line, so its draw lines come before its lights.
                        Console.WriteLine($"{entity.GetType().Name} at {entity.Position.ToText()}{(entity.Width > 0 ? $" {entity.Width}x{entity.Height}" : "")}");
                        entity.Render();
                        foreach (VertexLight light in entity.Components.OfType<VertexLight>())
                        {
                            Console.WriteLine($"  light {ColorName(light.Color)} at {(entity.Position + light.Position).ToText()}");
                        }
                    }
                    break;
                default:
                    // Any other command throws, so Unload is reached only when the whole script
                    // runs.
                    throw new InvalidDataException($"not a script line: {line}");
            }
        }
        module.Unload();
    }

    /// <summary>
    /// Color.Red prints as Red, and a color with no named match prints its own text; where two
    /// names share a value, whichever reflection returns first wins.
    /// </summary>
    private static string ColorName(Color color) => typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static)
        .FirstOrDefault(p => p.PropertyType == typeof(Color) && color.Equals(p.GetValue(null)))?.Name ?? color.ToString();
}
