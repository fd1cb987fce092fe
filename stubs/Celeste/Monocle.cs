// Stands in for the game's engine, Monocle: only what ZSides and the example call, with plain behaviour.
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Monocle;

public static class Engine
{
    /// <summary>
    /// Fixed here, unlike Monocle, where DeltaTime is recomputed each frame from elapsed time and
    /// time rate.
    /// </summary>
    public static float DeltaTime => 1f / 60f;
    /// <summary>
    /// Takes effect at once here, while Monocle switches to the new scene only at the end of the
    /// current frame.
    /// </summary>
    public static Scene Scene { get; set; }
}

public static class Ease
{
    public static float QuadOut(float t) => 1f - (1f - t) * (1f - t);
}

public static class Calc
{
    public static string ToText(this Vector2 v) => FormattableString.Invariant($"({v.X}, {v.Y})");
}

[AttributeUsage(AttributeTargets.Class)]
public class TrackedAttribute : Attribute
{
}

public class Entity
{
    public Vector2 Position;
    public int Depth;
    public float Width;
    public float Height;
    public Scene Scene { get; private set; }
    public List<Component> Components { get; } = new();

    public Entity(Vector2 position = default)
    {
        Position = position;
    }

    public float X
    {
        get => Position.X;
        set => Position.X = value;
    }

    public void Add(Component component)
    {
        component.Entity = this;
        Components.Add(component);
    }

    public void Remove(Component component) => Components.Remove(component);

    public void RemoveSelf() => Scene?.Remove(this);

    public virtual void Added(Scene scene) => Scene = scene;

    public virtual void Awake(Scene scene)
    {
    }

    public virtual void Update()
    {
        foreach (Component component in Components.ToArray())
        {
            component.Update();
        }
    }

    public virtual void Render()
    {
        foreach (Component component in Components.ToArray())
        {
            component.Render();
        }
    }
}

public class Scene
{
    private readonly List<Entity> entities = new();
    private readonly List<Entity> adding = new();
    private readonly List<Entity> removing = new();

    public Scene()
    {
        Tracker = new Tracker(entities);
    }

    public Tracker Tracker { get; }
    public IReadOnlyList<Entity> Entities => entities;

    public void Add(Entity entity) => adding.Add(entity);

    public void Remove(Entity entity) => removing.Add(entity);

    // Removes what was removed, then puts in all that was added, and only then awakes them.
    public void UpdateLists()
    {
        entities.RemoveAll(removing.Contains);
        removing.Clear();
        Entity[] added = adding.ToArray();
        adding.Clear();
        entities.AddRange(added);
        foreach (Entity entity in added)
        {
            entity.Added(this);
        }
        foreach (Entity entity in added)
        {
            entity.Awake(this);
        }
    }

    public void Update()
    {
        UpdateLists();
        foreach (Entity entity in entities.ToArray())
        {
            entity.Update();
        }
    }
}

public class Tracker
{
    private readonly List<Entity> entities;

    public Tracker(List<Entity> entities)
    {
        this.entities = entities;
    }

    /// <summary>
    /// Searches every entity whether or not its type is [Tracked], unlike Monocle, whose tracker
    /// keeps lists only for tracked types.
    /// </summary>
    public T GetEntity<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();

    public List<Entity> GetEntities<T>() where T : Entity => entities.Where(e => e is T).ToList();
}

public class Component
{
    public Entity Entity { get; set; }

    public virtual void Update()
    {
    }

    public virtual void Render()
    {
    }
}

public class Coroutine : Component
{
    private readonly Stack<IEnumerator> routines = new();
    private float waitTimer;

    public Coroutine(IEnumerator routine)
    {
        routines.Push(routine);
    }

    /// <summary>
    /// A finished coroutine stays on its entity here, while Monocle's removes itself by default
    /// when its routine ends.
    /// </summary>
    public override void Update()
    {
        if ((waitTimer -= Engine.DeltaTime) > 0)
        {
            return;
        }
        while (routines.Count > 0)
        {
            IEnumerator routine = routines.Peek();
            if (!routine.MoveNext())
            {
                routines.Pop();
                continue;
            }
            switch (routine.Current)
            {
                case float seconds: waitTimer = seconds; break;
                case int seconds: waitTimer = seconds; break;
                case IEnumerator inner: routines.Push(inner); break;
            }
            return;
        }
    }
}

public class MTexture
{
    public MTexture(string path, int width, int height)
    {
        Path = path;
        Width = width;
        Height = height;
    }

    public string Path { get; }
    public int Width { get; }
    public int Height { get; }

    public void Draw(Vector2 position) => Console.WriteLine($"  draw {Path} at {position.ToText()}");

    public void DrawCentered(Vector2 position) => Draw(position - new Vector2(Width, Height) / 2);
}

public class Image : Component
{
    public Vector2 Position;

    public Image(MTexture texture)
    {
        Texture = texture;
    }

    public MTexture Texture { get; }

    public override void Render() => Texture.Draw(Entity.Position + Position);
}

public class Sprite
{
    public string CurrentAnimationID { get; private set; }

    public void Play(string id) => CurrentAnimationID = id;
}
