/*
 * Scripted cutscenes for a Celeste map, each a CutsceneEntity that Everest builds when an event
 * trigger with the matching ID fires. They share one path: the constructor keeps the player,
 * OnBegin puts the player in the dummy state and starts a coroutine, and the coroutine walks,
 * waits, shows dialog and fades music parameters or a tagged foreground blackout. EndCutscene then
 * leads to OnEnd, which writes session flags and, in all but CS_HomeEnd, returns the player to the
 * normal state. Those flags are the only state passed on, and three cutscenes read a flag their
 * own OnEnd sets to tell whether they already ran.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.ZSides;

public static class Cutscenes
{
    /// <summary>
    /// Everest creates this entity with the trigger, player and event ID when an event trigger
    /// using this ID is activated; here the trigger and ID are not used.
    /// </summary>
    [CustomEvent("REMIXcontest26/welvitia_cityEnd")]
    public class CS_CityEnd : CutsceneEntity
    {
        private Player player;
        private Bonfire bonfire;
        /// <summary>
        /// Created partway through the coroutine, then kept so OnEnd can take it out of the scene.
        /// </summary>
        private BirdNPC bird;

        public CS_CityEnd(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            // The dummy state stops player input and lets DummyWalkTo and the sprite calls below
            // drive the player.
            player.StateMachine.state = Player.StDummy;
            level.Session.Dreaming = true;
            // The first tracked Bonfire in the scene; its X anchors every walk target in the
            // coroutine.
            bonfire = Scene.Tracker.GetEntity<Bonfire>();
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            // OnEnd is also reached when the cutscene is skipped, so these flags and the bird
            // removal take effect however the scene ends.
            level.Session.SetFlag("welvitia_remix_blackout", true);
            Scene.Remove(bird);
            player.StateMachine.state = Player.StNormal;
            level.Session.SetFlag("welvitia_remix_lab1teleport", true);
        }

        private IEnumerator Cutscene(Level level)
        {
            // The flanger music parameter climbs in steps of 0.25 at each stage of the scene,
            // reaching 1 as the bird falls.
            Audio.SetMusicParam("flanger", 0.25f);
            yield return 0.5f;
            yield return player.DummyWalkTo(bonfire.X + 40);
            yield return 1.5f;
            player.Facing = Facings.Left;
            yield return 0.5f;
            yield return Textbox.Say("welvitia_remix_cityend");
            yield return 0.2f;
            yield return player.DummyWalkTo(bonfire.X - 12);
            yield return 0.2f;
            player.Facing = Facings.Right;
            // With auto-animate off, the dummy logic no longer overrides the sprite, so duck, idle
            // and sleep stay as played; it is turned back on only for the walk in between.
            player.DummyAutoAnimate = false;
            player.Sprite.Play("duck");
            yield return 0.5f;
            bonfire?.SetMode(Bonfire.Mode.Lit);
            Audio.SetMusicParam("flanger", 0.5f);
            yield return 1f;
            player.Sprite.Play("idle");
            yield return 0.4f;
            player.DummyAutoAnimate = true;
            yield return player.DummyWalkTo(bonfire.X - 24);
            yield return 0.4f;
            player.DummyAutoAnimate = false;
            player.Facing = Facings.Right;

            player.Sprite.Play("sleep");
            Audio.SetMusicParam("flanger", 0.75f);
            Audio.Play("event:/char/madeline/campfire_sit", player.Position);
            yield return 4f;

            // The bird starts 88 px right of and 200 px above the player, and ends 1 px right of
            // and 12 px above the player.
            bird = new BirdNPC(player.Position + new Vector2(88, -200), BirdNPC.Modes.None);
            Scene.Add(bird);
            var instance = Audio.Play("event:/game/general/bird_in", bird.Position);
            bird.Facing = Facings.Left;
            bird.Sprite.Play("fall");

            Vector2 from = bird.Position;
            Vector2 to = player.Position + new Vector2(1f, -12f);
            float percent = 0f;
            Audio.SetMusicParam("flanger", 1);
            // Flight tween: percent grows by DeltaTime * 0.5 per frame, so the fall takes about 2
            // seconds at any frame rate. QuadOut eases to a stop; e.g. at percent 0.5 the bird has
            // covered 1 - 0.5² = 0.75 of the path, which is also when it switches to the fly
            // animation.
            while (percent < 1f)
            {
                bird.Position = from + (to - from) * Ease.QuadOut(percent);
                // Moves the bird_in sound instance along with the bird.
                Audio.Position(instance, bird.Position);
                if (percent > 0.5f)
                {
                    bird.Sprite.Play("fly");
                }
                percent += Engine.DeltaTime * 0.5f;
                // The music fade parameter drops from 1 toward 0 as the bird descends.
                Audio.SetMusicParam("fade", 1f - percent);
                yield return null;
            }

            // The loop's last step used a percent below 1, so the bird is snapped to the exact end
            // point.
            bird.Position = to;
            bird.Sprite.Play("idle");

            yield return 0.5f;
            bird.Sprite.Play("croak");

            yield return 0.6f;
            Audio.Play("event:/welvitia/remix/sfx/wakeup", bird.Position);
            yield return 0.3f;
            EndCutscene(level);
        }
    }

    [CustomEvent("REMIXcontest26/welvitia_lab1")]
    public class CS_Lab1 : CutsceneEntity
    {
        private Player player;
        /// <summary>
        /// Foreground Parallax tagged welvitia_remix_blackoutTag; the coroutine fades its Alpha out
        /// and back in.
        /// </summary>
        private Parallax blackout;

        public CS_Lab1(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            // Every foreground backdrop is scanned and the last tagged one is kept; as yields null
            // if the tagged backdrop is not a Parallax.
            foreach (var backdrop in level.Foreground.Backdrops)
            {
                if (backdrop.Tags.Contains("welvitia_remix_blackoutTag") && backdrop != null) {
                    blackout = backdrop as Parallax;
                }
            }
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            player.StateMachine.state = Player.StNormal;
            // labreveal stays set only while the cutscene runs; coreteleport is what the cutscene
            // leaves set.
            level.Session.SetFlag("welvitia_remix_labreveal", false);
            level.Session.SetFlag("welvitia_remix_coreteleport", true);
        }

        private IEnumerator Cutscene(Level level)
        {
            yield return 3.5f;
            Audio.SetMusic("event:/welvitia/remix/music/java");

            // The blackout fades from 1 to 0 at 0.1 per second, about 10 seconds, while fade is
            // set to 1 - alpha so the music comes in as the room appears; e.g. after 5 seconds
            // alpha and fade are both about 0.5.
            float alpha = 1;
            while (alpha > 0)
            {
                Audio.SetMusicParam("fade", 1f - alpha);
                blackout.Alpha = alpha;
                alpha -= Engine.DeltaTime * 0.1f;
                yield return null;
            }

            // Set only after the blackout is fully clear.
            level.Session.SetFlag("welvitia_remix_labreveal", true);
            yield return 1.5f;
            // NameReveal is passed as a dialog event and runs when the dialog reaches its trigger.
            yield return Textbox.Say("welvitia_remix_lab1", NameReveal);

            // This reverses the first loop at the same rate: alpha starts from where that loop
            // stopped, at or just under 0, and the music fades back down as the black returns.
            while (alpha < 1)
            {
                Audio.SetMusicParam("fade", 1f - alpha);
                blackout.Alpha = alpha;
                alpha += Engine.DeltaTime * 0.1f;
                yield return null;
            }
            EndCutscene(level);
        }
        /// <summary>
        /// Holds labreveal2 on for 1.1 seconds, then clears it.
        /// </summary>
        private IEnumerator NameReveal()
        {
            (Scene as Level).Session.SetFlag("welvitia_remix_labreveal2", true);
            yield return 1.1f;
            (Scene as Level).Session.SetFlag("welvitia_remix_labreveal2", false);
            
        }
    }

    [CustomEvent("REMIXcontest26/welvitia_lab2")]
    public class CS_Lab2 : CutsceneEntity
    {
        private Player player;
        private Parallax blackout;

        public CS_Lab2(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            foreach (var backdrop in level.Foreground.Backdrops)
            {
                if (backdrop.Tags.Contains("welvitia_remix_blackoutTag") && backdrop != null) {
                    blackout = backdrop as Parallax;
                }
            }
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            player.StateMachine.state = Player.StNormal;
            level.Session.SetFlag("welvitia_remix_labreveal", false);
            // Here refteleport, not coreteleport, is the flag left set.
            level.Session.SetFlag("welvitia_remix_refteleport", true);
        }
        private IEnumerator Cutscene(Level level)
        {
            yield return 2;
            Audio.SetMusic("event:/welvitia/remix/music/java");

            float alpha = 1;
            // Faster than CS_Lab1: at 0.3 per second the blackout clears in about 3.3 seconds, and
            // at 0.35 per second below it returns in about 2.9.
            while (alpha > 0)
            {
                Audio.SetMusicParam("fade", 1f - alpha);
                blackout.Alpha = alpha;
                alpha -= Engine.DeltaTime * 0.3f;
                yield return null;
            }

            level.Session.SetFlag("welvitia_remix_labreveal", true);
            yield return 1;
            yield return Textbox.Say("welvitia_remix_lab2", NameReveal);

            while (alpha < 1)
            {
                Audio.SetMusicParam("fade", 1f - alpha);
                blackout.Alpha = alpha;
                alpha += Engine.DeltaTime * 0.35f;
                yield return null;
            }
            EndCutscene(level);
        }
        /// <summary>
        /// The same flag pulse as in CS_Lab1, held for 0.8 seconds.
        /// </summary>
        private IEnumerator NameReveal()
        {
            (Scene as Level).Session.SetFlag("welvitia_remix_labreveal2", true);
            yield return 0.8f;
            (Scene as Level).Session.SetFlag("welvitia_remix_labreveal2", false);
        }
    }

    [CustomEvent("REMIXcontest26/welvitia_refFall")]
    public class CS_RefFall : CutsceneEntity
    {
        private Player player;
        public CS_RefFall(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
            // Removing the trigger at construction keeps it from starting this cutscene again
            // while the room stays loaded.
            trigger.RemoveSelf();
        }
        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            player.StateMachine.state = Player.StNormal;
            // templefell marks this cutscene as played; the coroutine checks it first.
            level.Session.SetFlag("welvitia_remix_templefell", true);
        }
        public IEnumerator Cutscene(Level level)
        {
            // A previous run's OnEnd set templefell, so in that case EndCutscene is called before
            // anything else.
            if(level.Session.GetFlag("welvitia_remix_templefell")) EndCutscene(level);
            yield return 2;
            yield return Textbox.Say("welvitia_remix_afterfall", SpookySound);
            yield return player.DummyWalkTo(player.Position.X + 16);
            EndCutscene(level);
        }
        /// <summary>
        /// Dialog event: walks the player 8 px right, then plays the spirit sound at the player's
        /// position; with the 16 px walk after the dialog, the player ends 24 px right of the
        /// start.
        /// </summary>
        private IEnumerator SpookySound()
        {
            yield return player.DummyWalkTo(player.Position.X + 8);
            Audio.Play("event:/welvitia/remix/sfx/spirit1", player.Position);
        }

    }

    [CustomEvent("REMIXcontest26/welvitia_EccoMeet")]
    public class CS_EccoMeet : CutsceneEntity
    {
        private Player player;
        public CS_EccoMeet(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }
        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            player.StateMachine.state = Player.StNormal;
            // ecco1 marks the meeting as seen and is checked at the start of Cutscene.
            level.Session.SetFlag("welvitia_remix_ecco1", true);
        }
        public IEnumerator Cutscene(Level level)
        {
            if (level.Session.GetFlag("welvitia_remix_ecco1")) EndCutscene(level);
            yield return Textbox.Say("welvitia_remix_ecco1");
            EndCutscene(level);
        }
    }

    [CustomEvent("REMIXcontest26/welvitia_EccoFaceOff")]
    public class CS_EccoFaceOff : CutsceneEntity
    {
        private Player player;
        public CS_EccoFaceOff(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }
        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            level.Session.SetFlag("welvitia_remix_blackout", true);
            player.StateMachine.state = Player.StNormal;
            level.Session.SetFlag("welvitia_remix_lab3teleport", true);
        }

        public IEnumerator Cutscene(Level level)
        {
            // VortexZoom and PlayerZoom are dialog events, matched in order to the dialog's
            // triggers.
            yield return Textbox.Say("welvitia_remix_ecco2", VortexZoom, PlayerZoom);
            EndCutscene(level);
        }
        /// <summary>
        /// Pans the camera over 3 seconds to the welvitia_queen cutscene node, then holds for half
        /// a second.
        /// </summary>
        public IEnumerator VortexZoom()
        {
            yield return CameraTo(CutsceneNode.Find("REMIXcontest26/welvitia_queen").Position, 3);
            yield return 0.5f;
        }
        /// <summary>
        /// Pans the camera over 3 seconds to the welvitia_player node.
        /// </summary>
        public IEnumerator PlayerZoom()
        {
            yield return CameraTo(CutsceneNode.Find("REMIXcontest26/welvitia_player").Position, 3);
        }
    }

    [CustomEvent("REMIXcontest26/welvitia_lab3")]
    public class CS_Lab3 : CutsceneEntity
    {
        private Player player;
        private Parallax blackout;

        public CS_Lab3(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }
        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            // Keeps the camera following the player while in the dummy state.
            player.ForceCameraUpdate = true;
            // lab3camera is on only for the cutscene; OnEnd clears it and sets lab3killcamera,
            // which the coroutine checks to spot a repeat run.
            level.Session.SetFlag("welvitia_remix_lab3camera", true);
            foreach (var backdrop in level.Foreground.Backdrops)
            {
                if (backdrop.Tags.Contains("welvitia_remix_blackoutTag") && backdrop != null) {
                    blackout = backdrop as Parallax;
                }
                
            }
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            level.Session.SetFlag("welvitia_remix_lab3camera", false);
            level.Session.SetFlag("welvitia_remix_lab3killcamera", true);
            // Clears the blackout flag and puts the blackout's alpha back to 1, undoing the
            // coroutine's fade.
            level.Session.SetFlag("welvitia_remix_blackout", false);
            level.Session.SetFlag("welvitia_remix_labreveal", false);
            blackout.Alpha = 1;
            player.StateMachine.state = Player.StNormal;
        }

        public IEnumerator Cutscene(Level level)
        {
            if (level.Session.GetFlag("welvitia_remix_lab3killcamera")) EndCutscene(level);

            yield return 1;
            level.Session.SetFlag("welvitia_remix_labreveal", true);
            Audio.SetMusic("event:/welvitia/remix/music/java");

            // At 1 per second the blackout clears in about a second, with the music fading in as 1
            // - alpha.
            float alpha = 1;
            while (alpha > 0)
            {
                Audio.SetMusicParam("fade", 1f - alpha);
                blackout.Alpha = alpha;
                alpha -= Engine.DeltaTime * 1f;
                yield return null;
            }

            yield return 1f;
            yield return Textbox.Say("welvitia_remix_lab3");
            EndCutscene(level);
        }
    }

    [CustomEvent("REMIXcontest26/welvitia_lab4")]
    public class CS_Lab4 : CutsceneEntity
    {
        private Player player;
        private Parallax blackout;

        public CS_Lab4(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            player.Facing = Facings.Left;
            foreach (var backdrop in level.Foreground.Backdrops)
            {
                if (backdrop.Tags.Contains("welvitia_remix_blackoutTag") && backdrop != null) {
                    blackout = backdrop as Parallax;
                }
            }
            Add(new Coroutine(Cutscene(level)));
        }
        public override void OnEnd(Level level)
        {
            player.StateMachine.State = Player.StNormal;
            // Only the blackout flag is cleared; no teleport flag is set here.
            level.Session.SetFlag("welvitia_remix_blackout", false);
        }
        public IEnumerator Cutscene(Level level)
        {
            yield return 3.5f;
            // Clears the blackout at 0.2 per second, about 5 seconds; unlike the other lab scenes,
            // it leaves the fade parameter alone and changes the track only after the fade.
            float alpha = 1;
            while (alpha > 0)
            {
                blackout.Alpha = alpha;
                alpha -= Engine.DeltaTime * 0.2f;
                yield return null;
            }
            Audio.SetMusic("event:/welvitia/remix/music/exhale");
            yield return Textbox.Say("welvitia_remix_lab4");
            EndCutscene(level);
        }
    }

    [CustomEvent("REMIXcontest26/welvitia_homeEnd")]
    public class CS_HomeEnd : CutsceneEntity
    {
        private Player player;
        public CS_HomeEnd(EventTrigger trigger, Player player, string eventID) : base(true, false)
        {
            this.player = player;
        }
        public override void OnBegin(Level level)
        {
            player.StateMachine.state = Player.StDummy;
            Add(new Coroutine(Cutscene(level)));

        }
        /// <summary>
        /// On end, plays a one-shot sound with no position and sets heartend.
        /// </summary>
        public override void OnEnd(Level level)
        {
            Audio.Play("event:/game/01_forsaken_city/birdbros_thrust");
            level.Session.SetFlag("welvitia_remix_heartend", true);
        }

        public IEnumerator Cutscene(Level level)
        {
            player.Facing = Facings.Right;
            yield return Textbox.Say("welvitia_remix_home");
            EndCutscene(level);
        }
    }

}
