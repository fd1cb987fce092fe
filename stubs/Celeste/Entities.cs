// Stands in for Everest's attributes that name a mod's entities and cutscene events.
using System;

namespace Celeste.Mod.Entities;

[AttributeUsage(AttributeTargets.Class)]
public class CustomEntityAttribute : Attribute
{
    public CustomEntityAttribute(params string[] ids)
    {
        IDs = ids;
    }

    public string[] IDs { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public class CustomEventAttribute : Attribute
{
    public CustomEventAttribute(params string[] ids)
    {
        IDs = ids;
    }

    public string[] IDs { get; }
}
