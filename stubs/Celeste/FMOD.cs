// Stands in for FMOD Studio, the game's sound engine: an event instance is only where it plays.
using Microsoft.Xna.Framework;

namespace FMOD.Studio;

public class EventInstance
{
    public Vector2 Position;
}
