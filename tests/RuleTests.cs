// The rules that the jobs rest on: parsing, the state machines, the language tables, the cache,
// the activation's reply and the update paths.
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using Mono.Xml;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// Checks the rules the jobs rest on, mostly by calling the game's classes directly: the XML
/// parser, the language tables, the FSM's order of exit and enter, the card lifecycle and its
/// object cache, and the activation and update helpers. Private members such as GetNation,
/// HandleJson and GetPath are reached by reflection, so renaming them breaks these tests. Tests
/// that need scene objects start a run with Play or ToAr first, because Find only sees objects in a
/// running scene.
/// </summary>
public class XmlAndLanguageRules
{
    [Fact]
    public void SecurityParserBuildsTheTreeWithDecodedValues()
    {
        var sp = new SecurityParser();
        // One document covers a prolog, a comment, named entities, decimal and hex character
        // references, CDATA and a self-closing element; a second LoadXml on the same parser must
        // replace the earlier tree.
        sp.LoadXml("<?xml version=\"1.0\"?><!-- c --><root><a v='x &amp; &lt;y&gt; &#65;&#x42;'>t &quot;q&quot;<![CDATA[<raw>]]></a><b/></root>");
        SecurityElement root = sp.ToXml();
        Assert.Equal("root", root.Tag);
        var a = (SecurityElement)root.Children[0];
        Assert.Equal("x & <y> AB", a.Attribute("v"));
        Assert.Equal("t \"q\"<raw>", a.Text);
        Assert.Equal("b", ((SecurityElement)root.Children[1]).Tag);
        sp.LoadXml("<other/>");
        Assert.Equal("other", sp.ToXml().Tag);
    }

    /// <summary>
    /// Each case gives the 1-based line and column the parser reports: a mismatched close tag, an
    /// unclosed quote, an unknown entity, input ending inside an element, and a second root.
    /// </summary>
    [Theory]
    [InlineData("<a>\n  <b></c>\n</a>", 2, 8)]
    [InlineData("<a x=\"1></a>", 1, 9)]
    [InlineData("<a>&foo;</a>", 1, 4)]
    [InlineData("<a>", 1, 4)]
    [InlineData("<a/><b/>", 1, 5)]
    public void MalformedXmlThrowsWithItsPosition(string xml, int line, int column)
    {
        var e = Assert.Throws<SmallXmlParserException>(() => new SecurityParser().LoadXml(xml));
        Assert.Equal((line, column), (e.Line, e.Column));
        Assert.EndsWith("At (" + line + "," + column + ")", e.Message);
    }

    [Fact]
    public void GlobalValReadsUiXmlAfreshAndKeepsTheLanguages()
    {
        GlobalVal.ReadXml();
        // Changing an entry and reading again proves that ReadXml rebuilds dicuitext rather than
        // keeping old entries.
        GlobalVal.dicuitext["0"]["zh"] = "changed";
        GlobalVal.ReadXml();
        Assert.Equal("开始AR", GlobalVal.dicuitext["0"]["zh"]);
        Assert.Equal("lang/bear_es.mp3", GlobalVal.dicaudio_path["Bear"]["es"]);
        Assert.Equal("roar/tiger.wav", GlobalVal.dicroar_path["Tiger"]);
        Assert.Equal(-120f, GlobalVal.dicroation["Lion"]);

        // An empty name is accepted and read back as empty; SetCurLang takes either a Langue value
        // or its name.
        GlobalVal.SetCurLang(string.Empty);
        Assert.Equal(string.Empty, GlobalVal.GetCurLangName());
        GlobalVal.SetCurLang(Langue.ko);
        Assert.Equal("ko", GlobalVal.GetCurLangName());
        GlobalVal.SetCurLang("es");
        Assert.Equal(Langue.es, GlobalVal.GetCurLang());
        // Tiger is a trial card and Lion is not.
        Assert.True(GlobalVal.CheckifTry("Tiger"));
        Assert.False(GlobalVal.CheckifTry("Lion"));
    }

    [Fact]
    public void AudioLanguagesAreKeptInPlayerPrefs()
    {
        // The testxml scene gives the test a running player to hold PlayerPrefs.
        Play("--scene testxml");
        // The languages are stored joined by commas and split again when read.
        GlobalVal.SetAudioLang(new[] { "en", "zh" });
        Assert.Equal("en,zh", PlayerPrefs.GetString("AudioLang"));
        Assert.Equal(new[] { "en", "zh" }, GlobalVal.GetAudioLang());
    }

    [Fact]
    public void EnumToolMapsNamesAndRejectsOthers()
    {
        Assert.Equal("zh", EnumTool.EnumtoString(Langue.zh));
        Assert.Equal(Langue.ko, EnumTool.StringtoEnum("ko"));
        // Unknown names map to Langue.none, and none itself is not a valid language name.
        Assert.Equal(Langue.none, EnumTool.StringtoEnum("fr"));
        Assert.False(EnumTool.CheckLangnameValid("none"));
        // A language button carries the Langue value in its name, so Button5 means es.
        Assert.Equal(Langue.es, (Langue)int.Parse("Button5".Substring("Button".Length)));
    }

    [Fact]
    public void TheHomepagesDialogIsTheNormalModeAndFindsTheHomepage()
    {
        // fromhome and web are the same value as normal.
        Assert.Equal(Mode.normal, Mode.fromhome);
        Assert.Equal(Mode.normal, Mode.web);
        // The activate button opens a blocking panel, and cancel closes it.
        Play("--scene Homepage", "frames 2", "click btn_activate");
        Assert.Contains("active True", Show("panel_collider"));
        More("click btn_cancel", "frames 1");
        Assert.Contains("active False", Show("panel_collider"));
    }
}

/// <summary>
/// Checks the FSM's order of calls, then the card lifecycle in the AR scene: a loss during loading,
/// a repeated found, the cache, and the preload and dynamic-load paths.
/// </summary>
public class StateMachineRules
{
    /// <summary>
    /// A state that logs each call; when next is set, Enter changes state at once, which tests a
    /// change made from inside Enter.
    /// </summary>
    class Step : FSMState<List<string>>
    {
        readonly string name;
        public FSM<List<string>> machine;
        public Step next;
        public Step(string name) { this.name = name; }
        public override void Enter(List<string> log) { log.Add("enter " + name); if (next != null) machine.ChangeState(next); }
        public override void Execute(List<string> log) => log.Add("execute " + name);
        public override void Exit(List<string> log) => log.Add("exit " + name);
        public override string Name() => name;
    }

    [Fact]
    public void StatesAreLeftBeforeTheNextIsEnteredEvenFromEnter()
    {
        var log = new List<string>();
        var fsm = new FSM<List<string>>();
        var a = new Step("a") { machine = fsm };
        var any = new Step("any");
        var del = new Step("del") { machine = fsm, next = any };
        // Configure enters the first state, and each Update executes the current one.
        fsm.Configure(log, a);
        fsm.Update();
        fsm.ChangeState(del);
        fsm.Update();
        // del is exited before any is entered, even though the change came from del's own Enter,
        // and del never executes.
        Assert.Equal(new[] { "enter a", "execute a", "exit a", "enter del", "exit del", "enter any", "execute any" }, log);
    }

    [Fact]
    public void CardLostWhileLoadingIsLoadedButNotShown()
    {
        // The card is lost one frame into loading its model.
        ToAr("en", "wait 2", "track Bear found", "frames 1", "track Bear lost");
        string run = More("frames 3");
        // The load finishes with no card object to show, which is logged as an error, and no
        // greeting plays; the next sighting shows the loaded model.
        Assert.Contains("[ERROR] Del _cobj is null", run);
        Assert.DoesNotContain("[audio] play bear_en", run);
        Assert.Contains("active False", Show("Cards/Bear/Bear/Bear"));
        Assert.Contains("[audio] play bear_en", More("track Bear found", "frames 3"));
        Assert.Contains("active True", Show("Cards/Bear/Bear/Bear"));
    }

    [Fact]
    public void CardFoundAgainWhileShownIsNotShownTwice()
    {
        string run = ToAr("en", "wait 2", "track Bear found", "frames 5", "track Bear found", "wait 1");
        // A second found while the card is shown must not play the greeting again.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(run, "play bear_en"));
        More("track Bear lost", "frames 2");
        Assert.Contains("interactable False", Show("btn_photo"));
    }

    [Fact]
    public void CacheKeepsTheMostRecentAndEvictsPastMaxCount()
    {
        Play("--scene Ar", "frames 1");
        var cache = Find<Cache_Trackable_Obj>("ArManagerObj");
        // With a limit of two, a third name forces an eviction.
        cache.MaxCount = 2;
        GameObject Model(string name) { var root = new GameObject(name + "root"); var m = new GameObject(name); m.transform.parent = root.transform; return m; }
        GameObject a = Model("A"), b = Model("B"), c = Model("C");
        cache.CheckandHandleObj("A", a);
        cache.CheckandHandleObj("B", b);
        // Using A again leaves B as the least recently used, so adding C evicts B.
        cache.CheckandHandleObj("A", a);
        cache.CheckandHandleObj("C", c);
        // Eviction destroys B, and Unity destroys objects at the end of a frame, so a frame must
        // pass before b compares equal to null.
        More("frames 1");
        Assert.Null(cache.FindObj("B"));
        Assert.True(b == null);
        Assert.Same(a, cache.FindObj("A").obj);
        Assert.Same(c, cache.FindObj("C").obj);
        cache.ClearAll();
        Assert.Null(cache.FindObj("A"));
    }

    [Fact]
    public void PreloadModeLoadsEveryCardFirstAndShowsTheTrialOnes()
    {
        ToAr("en");
        // Turning off dynamic loading before the wait makes the manager preload every card.
        Find<ArManager_UGUI>("ArManagerObj").bDynLoadMode = false;
        string load = More("wait 2");
        Assert.Contains("preload...", load);
        Assert.Contains("3 loaded: Lion", load);
        // Preloaded models stay hidden until their card is found.
        Assert.Contains("active False", Show("Cards/Bear/Bear(Clone)"));
        string found = More("track Bear found", "frames 2");
        Assert.Contains("[audio] Bear plays bear_greeting", found);
        Assert.Contains("active True", Show("Cards/Bear/Bear(Clone)"));
        // Even with its Animation removed, tapping the bear still plays its roar.
        Object.Destroy(GameObject.Find("Cards/Bear/Bear(Clone)").GetComponent<Animation>());
        More("frames 1");
        Assert.Contains("[audio] Bear plays bear_roar", Capture(Find<New_Trackable_Pre>("Cards/Bear").OnTap));
        // 0.6 seconds after the tap, Effect0 has stopped emitting and Effect1 is emitting.
        More("wait 0.6");
        Assert.Contains("emit False", Show("Effect0(Clone)"));
        Assert.Contains("emit True", Show("Effect1(Clone)"));
        // Finding the lion, which is not a trial card, moves to the LoadQR scene.
        More("track Lion found", "frames 1");
        Assert.Equal("LoadQR", Engine.SceneName);
    }

    [Fact]
    public void NewTrackableDynLoadsOnFirstSightAndShowsTheCacheAfter()
    {
        ToAr("en");
        // An empty animal_root leaves PreLoadAll nothing to preload, so the tiger must load when
        // first seen.
        Find<PreLoadAll>("ArManagerObj").animal_root = new GameObject[0];
        var tiger = GameObject.Find("Cards/Tiger").AddComponent<New_Trackable_Dyn>();
        // The component is added by hand, so it is marked as trial and Init is called directly.
        tiger.btryversion = true;
        tiger.Init();
        More("wait 2");
        // The first sighting points at a missing bundle; the path is restored before the checked
        // sighting, so a failed load must not block a later one.
        Configs.dicitempath["Tiger"]["android_path"] = "missing.unity3d";
        More("track Tiger found", "frames 3", "track Tiger lost", "frames 1");
        Configs.dicitempath["Tiger"]["android_path"] = "tiger.unity3d";
        string first = More("track Tiger found", "frames 3");
        Assert.Contains("CheckandHandleObj: Tiger(Clone)", first);
        Assert.Contains("[audio] Tiger plays tiger_greeting", first);
        More("track Tiger lost", "frames 1");
        Assert.Contains("active False", Show("Cards/Tiger/Tiger(Clone)"));
        // Once the tiger is cached, a sighting takes the quickshow path instead of loading.
        string again = More("track Tiger found", "frames 2");
        Assert.Contains("quickshow", again);
        Assert.Contains("active True", Show("Cards/Tiger/Tiger(Clone)"));
    }
}

public class ActivationAndUpdateRules
{
    /// <summary>
    /// Finds a non-public instance method by name and invokes it; reflection writes out and ref
    /// results back into the args array.
    /// </summary>
    static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

    /// <summary>
    /// Goes from the homepage to the QR scan screen, where CheckQrCodeLogin sits on ARCamera.
    /// </summary>
    static CheckQrCodeLogin QrScreen()
    {
        Play("--lang en --scene Homepage", "frames 2", "click btn_activate", "click btn_ok", "frames 3");
        return Find<CheckQrCodeLogin>("ARCamera");
    }

    [Fact]
    public void TheNationComesFromTheKeysFirstCharacters()
    {
        var qr = QrScreen();
        Assert.Equal("us", Call(qr, "GetNation", "us0000000000000000"));
        Assert.Equal("cn", Call(qr, "GetNation", "cn0000000000000000"));
        // Other letters fall back to us, and a key that starts with digits counts as cn.
        Assert.Equal("us", Call(qr, "GetNation", "jp0000000000000000"));
        Assert.Equal("cn", Call(qr, "GetNation", "120000000000000000"));
    }

    [Fact]
    public void TheReplysFieldsAreReadWhenPresentAndZeroWhenAbsent()
    {
        var qr = QrScreen();
        // The last four slots receive Message, AlreadyActive, TotalActive and ErrorCode, and the
        // method returns Statue.
        var args = new object[] { "{\"Statue\":true,\"Message\":\"ok\",\"AlreadyActive\":2,\"TotalActive\":5,\"ErrorCode\":11}", null, 0, 0, 0 };
        Assert.True((bool)Call(qr, "HandleJson", args));
        Assert.Equal(new object[] { "ok", 2, 5, 11 }, args[1..]);
        // Numeric fields missing from the reply come back as 0.
        args = new object[] { "{\"Statue\":false,\"Message\":\"no\"}", null, 0, 0, 0 };
        Assert.False((bool)Call(qr, "HandleJson", args));
        Assert.Equal(new object[] { "no", 0, 0, 0 }, args[1..]);
    }

    [Fact]
    public void EachErrorCodeHasItsText()
    {
        var qr = QrScreen();
        Assert.Equal(GlobalVal.dicuitext["20"]["en"], Call(qr, "GetErrorCodeString", 11));
        Assert.Equal(GlobalVal.dicuitext["21"]["en"], Call(qr, "GetErrorCodeString", 6));
        // Code 0 gets text 13.
        Assert.Equal(GlobalVal.dicuitext["13"]["en"], Call(qr, "GetErrorCodeString", 0));
    }

    [Theory]
    [InlineData("t_android", "jar:file://{data}!/assets/ad/android_ad_en.unity3d")]
    [InlineData("android", "http://global.update.example/update/ad/android_ad_en.unity3d")]
    [InlineData("t_ios", "file:///{data}/Raw/ad/ios_ad_en.unity3d")]
    [InlineData("ios", "http://global.update.example/update/ad/ios_ad_en.unity3d")]
    [InlineData("pc", "http://global.update.example/update/ad/pc_ad_en.unity3d")]
    [InlineData("t_pc", "file://{cwd}/assetbundles/PC/ad.unity3d")]
    [InlineData("web", "")]
    public void EveryPlatformHasItsPathAndOtherLanguagesFallBackToEnglish(string platform, string path)
    {
        var getPath = typeof(AdUtils).GetMethod("GetPath", BindingFlags.Static | BindingFlags.NonPublic);
        string expected = path.Replace("{data}", Application.dataPath).Replace("{cwd}", System.Environment.CurrentDirectory);
        // French is requested on every platform and gets the English file; platforms prefixed t_
        // read local bundles, the others the global update host, and web gets an empty path.
        Assert.Equal(expected, getPath.Invoke(null, new object[] { platform, "ad", "fr" }));
        // GetOnlinePath2 builds the Chinese update path for zh.
        Assert.Equal("http://cn.update.example/update/ad_new/android_ad_zh.unity3d", AdUtils.GetOnlinePath2("ad", "zh"));
    }

    [Fact]
    public void AdTextAndTheLicencesLanguage()
    {
        Assert.Equal("了解更多", AdUtils.GetAdText("zh"));
        Assert.Equal("Aprender más", AdUtils.GetAdText("es"));
        Assert.Equal("자세히 알아보기", AdUtils.GetAdText("ko"));
        // An unknown language gets the English text.
        Assert.Equal("Learn more", AdUtils.GetAdText("fr"));
        Play("--lang ko --scene testxml");
        Assert.Equal("ko", AdUtils.GetLanguage_ByLic());
        // A licence language of CN maps to zh, and us maps to en.
        PlayerPrefs.SetString(AdUtils.key_language, "CN");
        Assert.Equal("zh", AdUtils.GetLanguage_ByLic());
        PlayerPrefs.SetString(AdUtils.key_language, "us");
        Assert.Equal("en", AdUtils.GetLanguage_ByLic());
    }
}
