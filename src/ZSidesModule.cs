/*
 * Everest module entry point that keeps the loaded instance and gives typed static access to its
 * settings, session and save data.
 */
using System;

namespace Celeste.Mod.ZSides;

public class ZSidesModule : EverestModule
{
    public static ZSidesModule Instance { get; private set; }

    public override Type SettingsType => typeof(ZSidesModuleSettings);
    /// <summary>
    /// Casts the object Everest built from SettingsType; valid only once the constructor has set
    /// Instance.
    /// </summary>
    public static ZSidesModuleSettings Settings => (ZSidesModuleSettings)Instance._Settings;

    public override Type SessionType => typeof(ZSidesModuleSession);
    public static ZSidesModuleSession Session => (ZSidesModuleSession)Instance._Session;

    public override Type SaveDataType => typeof(ZSidesModuleSaveData);
    public static ZSidesModuleSaveData SaveData => (ZSidesModuleSaveData)Instance._SaveData;

    public ZSidesModule()
    {
        Instance = this;
        Logger.SetLogLevel(nameof(ZSidesModule), LogLevel.Verbose);
    }

    public override void Load()
    {
    }

    public override void Unload()
    {
    }
}
