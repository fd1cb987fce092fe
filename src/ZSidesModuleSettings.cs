/*
 * Settings type the module registers; it adds no options.
 */
namespace Celeste.Mod.ZSides;

public class ZSidesModuleSettings : EverestModuleSettings
{
}
