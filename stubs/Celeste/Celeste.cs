// Stands in for the game, Celeste (with the parts Everest adds to it): only what ZSides and the example call,
// with plain behaviour. What the game would show or play is printed instead.
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Celeste;

public static class GFX
{
    public static readonly Dictionary<string, MTexture> Game = new();
}

public static class Dialog
{
    public static readonly Dictionary<string, string> Texts = new(StringComparer.OrdinalIgnoreCase);
}

public static class Textbox
{
    public static IEnumerator Say(string id, params Func<IEnumerator>[] triggers)
    {
        if (!Dialog.Texts.TryGetValue(id, out string text))
        {
            yield break;
        }
        Console.WriteLine($"say {id}: {text}");
        foreach (Match trigger in Regex.Matches(text, @"\{trigger (\d+)\}"))
        {
            yield return triggers[int.Parse(trigger.Groups[1].Value)]();
        }
    }
}

public static class Audio
{
    public static readonly Dictionary<string, float> MusicParams = new();

    public static EventInstance Play(string path, Vector2 position = default)
    {
        Console.WriteLine($"sfx {path}");
        return new EventInstance { Position = position };
    }

    public static void Position(EventInstance instance, Vector2 position) => instance.Position = position;

    public static void SetMusic(string path) => Console.WriteLine($"music {path}");

    public static void SetMusicParam(string name, float value) => MusicParams[name] = value;
}

public class Session
{
    private readonly HashSet<string> flags = new();

    public bool Dreaming;

    public bool GetFlag(string flag) => flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true)
    {
        if (setTo ? flags.Add(flag) : flags.Remove(flag))
        {
            Console.WriteLine($"flag {flag} {(setTo ? "true" : "false")}");
        }
    }
}

public class Level : Scene
{
    public Vector2 CameraPosition;
    public Session Session { get; } = new();
    public BackdropRenderer Foreground { get; } = new();
}

public class BackdropRenderer
{
    public List<Backdrop> Backdrops { get; } = new();
}

public class Backdrop
{
    public HashSet<string> Tags { get; } = new();
}

public class Parallax : Backdrop
{
    public float Alpha = 1f;
}

public enum Facings
{
    Right = 1,
    Left = -1
}

public class StateMachine
{
    public int state;

    public int State
    {
        get => state;
        set => state = value;
    }
}

[Tracked]
public class Player : Entity
{
    public const int StNormal = 0;
    public const int StDummy = 1;
    private const float WalkSpeed = 64f;

    public Facings Facing = Facings.Right;
    public bool DummyAutoAnimate = true;
    public bool ForceCameraUpdate;

    public Player(Vector2 position) : base(position)
    {
    }

    public StateMachine StateMachine { get; } = new();
    public Sprite Sprite { get; } = new();

    public IEnumerator DummyWalkTo(float x)
    {
        Facing = x < X ? Facings.Left : Facings.Right;
        while (X != x)
        {
            float step = WalkSpeed * Engine.DeltaTime;
            X = x > X ? Math.Min(X + step, x) : Math.Max(X - step, x);
            yield return null;
        }
    }
}

public class EntityData
{
    public Vector2 Position;
    public int Width;
    public int Height;
    public Dictionary<string, string> Values = new();

    public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out string value) ? value : defaultValue;

    public int Int(string key, int defaultValue = 0) => Values.TryGetValue(key, out string value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

    public bool Bool(string key, bool defaultValue = false) => Values.TryGetValue(key, out string value) ? bool.Parse(value) : defaultValue;
}

public class Trigger : Entity
{
    public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Width = data.Width;
        Height = data.Height;
    }

    public virtual void OnEnter(Player player)
    {
    }
}

public class Solid : Entity
{
    public Solid(Vector2 position, float width, float height, bool safe) : base(position)
    {
        Width = width;
        Height = height;
    }
}

[Tracked]
public class FakeWall : Entity
{
    public FakeWall(Vector2 position) : base(position)
    {
    }
}

[Tracked]
public class Bonfire : Entity
{
    public enum Mode
    {
        Unlit,
        Lit
    }

    public Bonfire(Vector2 position) : base(position)
    {
    }

    public Mode CurrentMode { get; private set; }

    public void SetMode(Mode mode) => CurrentMode = mode;
}

public class BirdNPC : Entity
{
    public enum Modes
    {
        None
    }

    public Facings Facing;

    public BirdNPC(Vector2 position, Modes mode) : base(position)
    {
    }

    public Sprite Sprite { get; } = new();
}

[Tracked]
public class CutsceneNode : Entity
{
    public CutsceneNode(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Name = data.Attr("nodeName");
    }

    public string Name { get; }

    public static CutsceneNode Find(string name) => Engine.Scene.Tracker.GetEntities<CutsceneNode>().Cast<CutsceneNode>().FirstOrDefault(n => n.Name == name);
}

public class EventTrigger : Trigger
{
    // The cutscene of each event id, as Everest registers them from [CustomEvent].
    public static readonly Dictionary<string, Func<EventTrigger, Player, string, Entity>> Events = new();

    private bool triggered;

    public EventTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        Event = data.Attr("event");
    }

    public string Event { get; }

    public override void OnEnter(Player player)
    {
        if (!triggered && Events.TryGetValue(Event, out var create))
        {
            triggered = true;
            Scene.Add(create(this, player, Event));
        }
    }
}

public abstract class CutsceneEntity : Entity
{
    /// <summary>
    /// Both arguments are ignored here, unlike the game, which keeps them for how a skipped
    /// cutscene ends.
    /// </summary>
    public CutsceneEntity(bool fadeInOnSkip = true, bool endingChapterAfter = false)
    {
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        OnBegin((Level)scene);
    }

    public abstract void OnBegin(Level level);

    public abstract void OnEnd(Level level);

    public void EndCutscene(Level level)
    {
        OnEnd(level);
        RemoveSelf();
    }

    /// <summary>
    /// Takes no easing here, so the camera moves linearly; the game's version also accepts an
    /// easer.
    /// </summary>
    public static IEnumerator CameraTo(Vector2 target, float duration)
    {
        Level level = (Level)Engine.Scene;
        Vector2 from = level.CameraPosition;
        for (float t = 0f; t < 1f; t += Engine.DeltaTime / duration)
        {
            level.CameraPosition = Vector2.Lerp(from, target, t);
            yield return null;
        }
        level.CameraPosition = target;
    }
}

public class TalkComponent : Component
{
    public Action<Player> OnTalk;

    /// <summary>
    /// bounds and drawAt are ignored here, while in the game they set where talking is possible and
    /// where the prompt is drawn.
    /// </summary>
    public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk)
    {
        OnTalk = onTalk;
    }
}

public class VertexLight : Component
{
    public Vector2 Position;
    public Color Color;

    /// <summary>
    /// alpha, startFade and endFade are ignored here, while the game uses them for the light's
    /// strength and falloff.
    /// </summary>
    public VertexLight(Vector2 position, Color color, float alpha, int startFade, int endFade)
    {
        Position = position;
        Color = color;
    }
}
