// The test scenes, the animation effects and the UI helpers, one test each.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// Runs each test scene and UI helper once and judges it by the log text that Play returns and by
/// the Show descriptions. Regex reads numbers and order out of the log.
/// </summary>
public class SceneTests
{
    [Fact]
    public void TestLaysOutTenInstancesInTwoRows()
    {
        Play("--scene Test", "frames 1");
        // Counting by name prefix covers every Person clone.
        Assert.Equal(10, Engine.AllObjects.Count(g => g.name.StartsWith("Person")));
        Assert.Contains("position (-1.00, 0.00, 3.00)", Show("Person7(Clone)"));
    }

    [Fact]
    public void TestEffectStopsEmittingAfterOneSecond()
    {
        // The effect emits at start and stops after one second.
        Play("--scene testEffect", "frames 1");
        Assert.Contains("emit True", Show("Effect(Clone)"));
        More("wait 1");
        Assert.Contains("emit False", Show("Effect(Clone)"));
    }

    [Fact]
    public void TestLoomRunsThreeThreadsAgainstTheFrameClock()
    {
        // Sixteen seconds leaves time for the ten-second wait to finish.
        string run = Play("--scene testLoom", "wait 16");
        int Line(string text) => run.IndexOf(text);
        Assert.True(Line("LoomTester") > 0);
        // Both numbers are frame counts: the 30-frame wait ends between frames 31 and 40, and the
        // 10-second wait ends 300 to 305 frames later, which is about 30 frames a second.
        int frames30 = int.Parse(Regex.Match(run, @"waited atleast 30 frames.*: (\d+)").Groups[1].Value);
        int seconds10 = int.Parse(Regex.Match(run, @"waited atleast 10 seconds.*: (\d+)").Groups[1].Value);
        Assert.InRange(frames30, 31, 40);
        Assert.InRange(seconds10 - frames30, 300, 305);
        // The deliberate error is logged after its warning, and interrupting threads A and B
        // raises ThreadInterruptedException after the terminate message.
        Assert.True(Line("About the throw an error") < Line("Error: Exception: This is an safe Error"));
        Assert.True(Line("Terminate thread A & B.") < Line("Error: ThreadInterruptedException"));
        Assert.True(Regex.Matches(run, "waited atleast 10 frames").Count >= 10);
    }

    [Fact]
    public void TestXmlListsEachCardWithItsBundle()
    {
        string run = Play("--scene testxml");
        // Each card name is followed by its bundle, one per line.
        Assert.Contains("Bear\nbear.unity3d\nTiger\ntiger.unity3d\nLion\nlion.unity3d\n", run);
    }

    [Fact]
    public void TestPlaysTheBearAndPrintsUiXml()
    {
        string run = Play("--scene test", "frames 2");
        // The first line after the scene header is the current language, zh.
        Assert.StartsWith("zh\n", run.Split("[scene] test\n")[1]);
        Assert.Contains("[audio] play bear_en", run);
        Assert.Contains("Bear es lang/bear_es.mp3", run);
        Assert.Contains("24 ko 확인", run);
    }

    [Fact]
    public void ManagerFlipsTheLanguageAndTriggersTheCardsMotion()
    {
        // L sets en to True, and a tap at 106,631 sets it back to False.
        Play("--scene Manager", "frames 1", "key L");
        Assert.Contains("en=True", Show("Manager"));
        More("tap 106 631");
        Assert.Contains("en=False", Show("Manager"));
        string motion = More("wait 1.2", "tap 879 155", "wait 1.2");
        Assert.Contains("[audio] Wav1 plays card0_sound", motion);
        Assert.Contains("[audio] Wav1 plays card1_sound", motion);
        Assert.Contains("count 2", Show("Card0/Emit1"));
        string space = More("key Space", "wait 1.2");
        // Space plays Take 001, then the card's sound, then Take 000, in that order.
        Assert.Matches(@"(?s)Take 001 on Card1.*Wav1 plays card1_sound.*Take 000 on Card1", space);
    }

    [Fact]
    public void PointerOverUiAnswersOverAGraphicOnly()
    {
        // tstart is a graphic, so every check reports the pointer over UI; at 700,100 there is no
        // graphic and every check reports none.
        Play("--scene Homepage", "frames 2", "tap tstart");
        Assert.True(PointerOverUI.Instance.IsPointerOverUIObject());
        Assert.Equal(1, IPointerOverUI.Instance.IsPointerOverUIObject());
        var canvas = Find<Canvas>("UIRoot");
        Assert.True(IPointerOverUI.Instance.IsPointerOverUIObject(canvas, Input.mousePosition));
        More("tap 700 100");
        Assert.False(PointerOverUI.Instance.IsPointerOverUIObject());
        Assert.Equal(0, IPointerOverUI.Instance.IsPointerOverUIObject());
        Assert.False(PointerOverUI.Instance.IsPointerOverUIObject(canvas, Input.mousePosition));
    }
}
