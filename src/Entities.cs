/*
 * Map entities for a switch puzzle, plus two standalone helpers. Talking to a Switch toggles it
 * and the switches whose Identifier is one above and one below. A SwitchController polls all
 * tracked switches each frame; once every one is on, it marks itself Won and sets a session flag,
 * and the switches then drop their talk prompt. RemoveFakeWalls deletes the room's FakeWalls when
 * entered, and SnowlessBridge is a solid strip tiled with a bridge texture.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.ZSides;

public static class Entities
{
    [CustomEntity("REMIXcontest26/welvitia_Switch")]
    [Tracked]
    public class Switch : Entity
    {
        private TalkComponent talker;
        private VertexLight light;

        private MTexture sprite;
        private string spritePath;

        /// <summary>
        /// Every tracked Switch, this one included, fetched once in Awake.
        /// </summary>
        private List<Entity> switches;

        public int Identifier { get; set; }
        public bool Activated { get; set; }

        public Switch(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            spritePath = "objects/REMIXcontest26/welvitia/";
            Identifier = data.Int("identifier", -1);
            Activated = data.Bool("startActivated");
            sprite = GFX.Game[spritePath + (Activated ? "on" : "off")];

            Depth = 1;
            // The talk zone is 12×8 px, starting 16 px below the entity's position; talking calls
            // SwapActive.
            Add(talker = new TalkComponent(new Rectangle(-6, 16, 12, 8), Vector2.Zero, SwapActive));
            Add(light = new VertexLight(Vector2.Zero, Activated ? Color.Green : Color.Red, 1f, 8, 16));
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            switches = Scene.Tracker.GetEntities<Switch>();
        }

        /// <summary>
        /// Flips this switch and those with Identifier one higher and one lower; a switch at 4 or
        /// more skips the upward search and one at 0 or less skips the downward one. E.g. pressing
        /// 2 flips 1, 2 and 3, while pressing 4 flips only 3 and 4.
        /// </summary>
        public void SwapActive(Player player)
        {
            SwapActiveSecondary(player);
            if(Identifier < 4)
            {
                foreach (Switch s in switches)
                {
                    if (s.Identifier == Identifier + 1)
                    {
                        s.SwapActiveSecondary(player);
                    }
                }
            }
            if (Identifier > 0)
            {
                foreach (Switch s in switches)
                {
                    if (s.Identifier == Identifier - 1)
                    {
                        s.SwapActiveSecondary(player);
                    }
                }
            }
        }
        /// <summary>
        /// Toggles one switch's sprite, sound and light colour, moving the light 8 px down when
        /// turned on and 8 px up when turned off; player is never read, so callers may pass null.
        /// </summary>
        public void SwapActiveSecondary(Player player)
        {
            if (Activated)
            {
                Audio.Play("event:/game/01_forsaken_city/console_yellow", Position);
                sprite = GFX.Game[spritePath + "off"];
                light.Position += new Vector2(0, -8f);
                light.Color = Color.Red;
                Activated = false;
            }
            else
            {
                Audio.Play("event:/game/01_forsaken_city/console_blue", Position);
                sprite = GFX.Game[spritePath + "on"];
                light.Position += new Vector2(0f,8f);
                light.Color = Color.Green;
                Activated = true;
            }
        }

        public override void Update()
        {
            base.Update();
            // Once the controller has won, the talk prompt is removed so the switches stop
            // responding.
            if (Scene.Tracker.GetEntity<SwitchController>().Won) Remove(talker);
        }
        public override void Render()
        {
            sprite.DrawCentered(Position);
        }
    }

    [CustomEntity("REMIXcontest26/welvitia_SwitchController")]
    [Tracked]
    public class SwitchController : Entity
    {
        private List<Entity> switches;

        public string Flag { get; set; }
        public bool Won { get; set; }
        public SwitchController(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Flag = data.Attr("flagOnWin", "welvitia_remix_puzzlewin");
            Won = false;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            switches = Scene.Tracker.GetEntities<Switch>();
            // If the win flag is already in the session, every switch that is off is turned on to
            // show the puzzle solved.
            if((Scene as Level).Session.GetFlag(Flag)) {
                Won = true;
                foreach (Switch s in switches)
                {
                    if (!s.Activated) s.SwapActiveSecondary(null);
                }
            }
        }
        public override void Update()
        {
            base.Update();
            // Won is never cleared, so the win check and the flag write happen only once.
            if (Won) return;
            // AND of every switch's Activated; with no switches it stays true and the puzzle wins
            // at once.
            bool win = true;
            foreach (Switch s in switches)
            {
                win &= s.Activated;
            }

            if (win) {
                Won = true;
                (Scene as Level).Session.SetFlag(Flag, true);
            }
        }
    }

    [CustomEntity("REMIXcontest26/welvitia_RemoveFakeWalls")]
    public class RemoveFakeWalls : Trigger
    {
        private List<Entity> fakewalls;
        public RemoveFakeWalls(EntityData data, Vector2 offset) : base(data, offset)
        {

        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            // Walls are gathered once in Awake, so only the FakeWalls present then are removed.
            fakewalls = Scene.Tracker.GetEntities<FakeWall>();
        }
        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            foreach (FakeWall f in fakewalls) { f.RemoveSelf(); }
        }
    }

    [CustomEntity("REMIXcontest26/snowlessBridge")]
    public class SnowlessBridge : Solid
    {
        public SnowlessBridge(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, 8, true)
        {
            var texture = GFX.Game["scenery/REMIXcontest26/welvitia/snowlessBridge"];
            // One image per texture width along the bridge, each placed 8 px above the top of the
            // 8 px tall collider.
            for (int i = 0; i < Width; i += texture.Width)
            {
                Rectangle clip = new Rectangle(0, 0, texture.Width, texture.Height);
                if (i + clip.Width > Width) clip.Width = (int)Width - i;
                Image image = new Image(texture);
                image.Position = new Vector2(i, -8);
                Add(image);
            }
        }
    }
}
