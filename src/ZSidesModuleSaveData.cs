/*
 * Save data type the module registers; it adds no fields.
 */
namespace Celeste.Mod.ZSides;

public class ZSidesModuleSaveData : EverestModuleSaveData
{
}
