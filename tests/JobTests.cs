/*
 * Runs the example host in-process against the mod folder and checks the text it prints. Play
 * sends a script through Example.Program.Run with the console redirected, and the helpers pick
 * switch textures or ordered lines out of that text. The host's registries, Engine.Scene and the
 * console writer are static, so each run overwrites the previous run's state. Tests read
 * Engine.Scene after Play to inspect the level the script left behind.
 */
using Celeste;
using Celeste.Mod;
using Monocle;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests;

// One class: the example's host is static (Engine.Scene, the registries), so the jobs run one at a time.
public class JobTests
{
    /// <summary>
    /// Five switches 16 apart, with only the fourth given startActivated=false; the closing blank
    /// line makes the text end in a newline, so appended lines start fresh.
    /// </summary>
    private const string Switches = """
        add REMIXcontest26/welvitia_Switch 0 0 identifier=0
        add REMIXcontest26/welvitia_Switch 16 0 identifier=1
        add REMIXcontest26/welvitia_Switch 32 0 identifier=2
        add REMIXcontest26/welvitia_Switch 48 0 identifier=3 startActivated=false
        add REMIXcontest26/welvitia_Switch 64 0 identifier=4

        """;

    /// <summary>
    /// CallerFilePath fixes this source file's path at compile time; two GetDirectoryName steps
    /// climb to the folder above tests, which holds everest.yaml, so the tests need the source tree
    /// they were built from.
    /// </summary>
    private static string Root([CallerFilePath] string file = "") => Path.GetDirectoryName(Path.GetDirectoryName(file));

    /// <summary>
    /// The console stays redirected afterwards, and the captured text holds Load's entity and event
    /// lines as well as everything the script prints.
    /// </summary>
    private static string Play(string script)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Example.Program.Run(Root(), new StringReader(script));
        return output.ToString();
    }

    // The switches' textures, in the order drawn, as a string of 1 (on) and 0 (off).
    private static string Textures(string output) => string.Concat(Regex.Matches(output, "welvitia/(on|off) ").Select(m => m.Groups[1].Value == "on" ? "1" : "0"));

    /// <summary>
    /// Each text must start a line and come after the previous match, because the search resumes
    /// past the last hit. A text that only begins a longer line still matches, while the very first
    /// output line never can, having no newline before it.
    /// </summary>
    private static void InOrder(string output, params string[] lines)
    {
        int at = 0;
        foreach (string line in lines)
        {
            int found = output.IndexOf("\n" + line, at, StringComparison.Ordinal);
            Assert.True(found >= 0, $"'{line}' not found in order in:\n{output}");
            at = found + line.Length + 1;
        }
    }

    [Fact]
    public void LoadCreatesTheModuleWithItsOwnTypesAndRegistersEveryId()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        EverestModule module = Example.Program.Load(Root());

        Type type = module.GetType();
        Assert.Equal("Celeste.Mod.ZSides.ZSidesModule", type.FullName);
        Assert.Same(module, type.GetProperty("Instance").GetValue(null));
        Assert.Equal(LogLevel.Verbose, Logger.Levels["ZSidesModule"]);
        Assert.Equal(["ZSidesModuleSettings", "ZSidesModuleSession", "ZSidesModuleSaveData"], new object[] { module._Settings, module._Session, module._SaveData }.Select(o => o.GetType().Name));
        string[] lines = output.ToString().Split('\n');
        // The nine events counted here are the nine ids the cutscene theory below plays.
        Assert.Equal(4, lines.Count(l => l.StartsWith("entity REMIXcontest26/")));
        Assert.Equal(9, lines.Count(l => l.StartsWith("event REMIXcontest26/")));
    }

    [Fact]
    public void TalkingToTheRightSwitchesSolvesThePuzzleAndStopsTheTalk()
    {
        // talk 2 comes after the win, so that switch has no TalkComponent left and the host prints
        // "nothing to talk to"; wait 0.1 runs six updates in between.
        string output = Play(Switches + "add REMIXcontest26/welvitia_SwitchController 0 0 flagOnWin=solved\ntalk 0\ntalk 3\nwait 0.1\ntalk 2\nrender\n");

        Assert.Equal(5, Regex.Matches(output, "sfx event:/game/01_forsaken_city/console_blue\n").Count);
        InOrder(output, "flag solved true", "nothing to talk to", "Switch at (0, 0)", "  draw objects/REMIXcontest26/welvitia/on at (-8, -8)", "  light Green at (0, 8)");
        Assert.Equal("11111", Textures(output));
    }

    [Fact]
    public void EndSwitchesFlipOneNeighbourAndMiddleOnesTwoWithTheirSoundAndLight()
    {
        string output = Play(Switches + "add REMIXcontest26/welvitia_SwitchController 0 0\ntalk 4\nrender\ntalk 2\nrender\n");

        // Ten digits from two renders: the first five follow talk 4, the last five follow talk 2.
        Assert.Equal("00011" + "01101", Textures(output));
        InOrder(output, "sfx event:/game/01_forsaken_city/console_yellow", "Switch at (48, 0)", "  light Red at (48, 0)");
        Assert.DoesNotContain("flag welvitia_remix_puzzlewin", output);
    }

    [Fact]
    public void RoomWhoseFlagIsSetStartsSolved()
    {
        // The flag is set before the controller is added, so the room starts solved and talk 1
        // finds nothing to talk to.
        string output = Play("flag welvitia_remix_puzzlewin\n" + Switches + "add REMIXcontest26/welvitia_SwitchController 0 0\nwait 0.1\ntalk 1\nrender\n");

        Assert.Contains("nothing to talk to", output);
        Assert.Equal("11111", Textures(output));
    }

    [Fact]
    public void EnteringTheRemoverRemovesEveryFakeWallAndNothingElse()
    {
        // placed[1] is the remover, so enter 1 fires it; its 16x16 size comes from the width and
        // height in its data.
        string output = Play("add player 0 0\nadd REMIXcontest26/welvitia_RemoveFakeWalls 0 0 width=16 height=16\nadd fakeWall 32 0\nadd fakeWall 48 0\nrender\nenter 1\nrender\n");

        // Splitting at "camera at" leaves Load's lines in [0] and the two renders in [1] and [2].
        string[] renders = output.Split("camera at");
        Assert.Equal(2, Regex.Matches(renders[1], "FakeWall at").Count);
        Assert.DoesNotContain("FakeWall at", renders[2]);
        Assert.Contains("Player at (0, 0)", renders[2]);
        Assert.Contains("RemoveFakeWalls at (0, 0) 16x16", renders[2]);
    }

    [Fact]
    public void BridgeIsAsWideAsPlacedAndDrawsATileEveryTextureWidth()
    {
        // Tiles at 100, 116 and 132 sit 16 apart and cover the width of 40; the draw count checks
        // that no fourth tile is drawn.
        string output = Play("add REMIXcontest26/snowlessBridge 100 50 width=40\nrender\n");

        InOrder(output, "SnowlessBridge at (100, 50) 40x8",
            "  draw scenery/REMIXcontest26/welvitia/snowlessBridge at (100, 42)",
            "  draw scenery/REMIXcontest26/welvitia/snowlessBridge at (116, 42)",
            "  draw scenery/REMIXcontest26/welvitia/snowlessBridge at (132, 42)");
        Assert.Equal(3, Regex.Matches(output, "  draw ").Count);
    }

    /// <summary>
    /// A foreground backdrop with this tag, used by the lab rooms; those whose room also has a flag
    /// line start with welvitia_remix_blackout set.
    /// </summary>
    private const string Blackout = "foreground welvitia_remix_blackoutTag";

    [Theory]
    [InlineData("cityEnd", "add bonfire 64 0", true, "say welvitia_remix_cityend", "sfx event:/game/general/bird_in", "sfx event:/welvitia/remix/sfx/wakeup", "flag welvitia_remix_blackout true", "flag welvitia_remix_lab1teleport true")]
    [InlineData("lab1", Blackout, true, "music event:/welvitia/remix/music/java", "say welvitia_remix_lab1", "flag welvitia_remix_labreveal2 true", "flag welvitia_remix_labreveal2 false", "flag welvitia_remix_labreveal false", "flag welvitia_remix_coreteleport true")]
    [InlineData("lab2", Blackout, true, "music event:/welvitia/remix/music/java", "say welvitia_remix_lab2", "flag welvitia_remix_labreveal2 true", "flag welvitia_remix_labreveal2 false", "flag welvitia_remix_labreveal false", "flag welvitia_remix_refteleport true")]
    [InlineData("refFall", "", true, "say welvitia_remix_afterfall", "sfx event:/welvitia/remix/sfx/spirit1", "flag welvitia_remix_templefell true")]
    [InlineData("EccoMeet", "", true, "say welvitia_remix_ecco1", "flag welvitia_remix_ecco1 true")]
    [InlineData("EccoFaceOff", "add cutsceneNode 100 0 nodeName=REMIXcontest26/welvitia_queen\nadd cutsceneNode 200 -40 nodeName=REMIXcontest26/welvitia_player\nenter 1\nwait 3.6\nrender", true,
        "say welvitia_remix_ecco2", "camera at (100, 0)", "flag welvitia_remix_blackout true", "flag welvitia_remix_lab3teleport true", "camera at (200, -40)")]
    [InlineData("lab3", Blackout + "\nflag welvitia_remix_blackout", true, "flag welvitia_remix_lab3camera true", "music event:/welvitia/remix/music/java", "say welvitia_remix_lab3", "flag welvitia_remix_lab3camera false", "flag welvitia_remix_lab3killcamera true", "flag welvitia_remix_blackout false")]
    [InlineData("lab4", Blackout + "\nflag welvitia_remix_blackout", true, "music event:/welvitia/remix/music/exhale", "say welvitia_remix_lab4", "flag welvitia_remix_blackout false")]
    [InlineData("homeEnd", "", false, "say welvitia_remix_home", "sfx event:/game/01_forsaken_city/birdbros_thrust", "flag welvitia_remix_heartend true")]
    public void EachCutsceneSaysItsDialogRunsItsTriggersAndSetsItsFlags(string id, string room, bool endsNormal, params string[] expected)
    {
        // placed[0] is the player and placed[1] the trigger, and wait 40 runs 2400 updates; an
        // empty room becomes a blank line that Run skips. EccoFaceOff's room enters, waits 216
        // updates and renders mid-cutscene, so the later enter 1 does nothing, since an
        // EventTrigger fires once.
        string output = Play($"add player 0 0\nadd eventTrigger 0 0 event=REMIXcontest26/welvitia_{id}\n{room}\nenter 1\nwait 40\nrender\n");

        InOrder(output, expected);
        // No type name containing CS_ in the last render means the cutscene entity has removed
        // itself.
        Assert.DoesNotContain("CS_", output.Split("camera at")[^1]);
        // homeEnd is the one case that leaves the player in the dummy state.
        Assert.Equal(endsNormal ? Player.StNormal : Player.StDummy, Engine.Scene.Tracker.GetEntity<Player>().StateMachine.State);
        // This holds at once for every id but cityEnd, which must also leave the session dreaming
        // and the bonfire lit.
        Assert.True(id != "cityEnd" || (((Level)Engine.Scene).Session.Dreaming && Engine.Scene.Tracker.GetEntity<Bonfire>().CurrentMode == Bonfire.Mode.Lit));
    }

    [Theory]
    [InlineData("refFall", "welvitia_remix_templefell")]
    [InlineData("EccoMeet", "welvitia_remix_ecco1")]
    [InlineData("lab3", "welvitia_remix_lab3killcamera")]
    public void GuardedCutsceneEndsAtOnceWhenItsFlagIsSet(string id, string flag)
    {
        // The flag is set before the trigger is entered; wait 0.1 gives six updates, and the
        // cutscene must end in them without saying anything.
        string output = Play($"flag {flag}\n{Blackout}\nadd player 0 0\nadd eventTrigger 0 0 event=REMIXcontest26/welvitia_{id}\nenter 1\nwait 0.1\nrender\n");

        Assert.DoesNotContain("say ", output);
        Assert.DoesNotContain("CS_", output);
        Assert.Equal(Player.StNormal, Engine.Scene.Tracker.GetEntity<Player>().StateMachine.State);
    }
}
