// Stands in for Everest, the game's mod loader: the module base and the logger, with plain behaviour.
using System;
using System.Collections.Generic;

namespace Celeste.Mod;

public abstract class EverestModule
{
    public EverestModuleSettings _Settings;
    public EverestModuleSession _Session;
    public EverestModuleSaveData _SaveData;

    public virtual Type SettingsType => null;
    public virtual Type SessionType => null;
    public virtual Type SaveDataType => null;

    public abstract void Load();

    public abstract void Unload();
}

public class EverestModuleSettings
{
}

public class EverestModuleSession
{
}

public class EverestModuleSaveData
{
}

public enum LogLevel
{
    Verbose,
    Debug,
    Info,
    Warn,
    Error
}

public static class Logger
{
    public static readonly Dictionary<string, LogLevel> Levels = new();

    /// <summary>
    /// Only records the level here; Everest's logger also filters what it writes by it.
    /// </summary>
    public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;
}
