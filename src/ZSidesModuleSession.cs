/*
 * Session data type the module registers; it adds no fields.
 */
namespace Celeste.Mod.ZSides;

public class ZSidesModuleSession : EverestModuleSession
{
}
